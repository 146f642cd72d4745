using UnityEngine;

public class RotatingIconAnimation : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // Ping-pongs between the current scale and 0.85 on every axis, taking 0.5 s each way, and
        // loops until the object is destroyed.
        iTween.ScaleTo(this.gameObject, iTween.Hash("x", 0.85f, "y", 0.85f, "z", 0.85f, "easeType", "easeInOutExpo", "loopType", "pingPong", "time", 0.5));
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    private void ScaleIcon()
    {
    }
}
