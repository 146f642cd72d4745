/*
 * Fetches JSON once from serverUrl when the component starts, parses it into ServerObject, sets
 * HasServerData and raises OnDataRecived, or raises OnDataFailedToRecive on a request error. Awake
 * keeps the first instance across scene loads and destroys later copies; the instance getter finds
 * one in the scene if it is read before any Awake has run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;

public class Server : MonoBehaviour
{
    public JObject ServerObject { get { return _serverObject; } }

    JObject _serverObject;

    public bool HasServerData { get { return _isDataRecived; } }

    public delegate void DataRecived();
    public delegate void DataReciveFailed();

    public static event DataRecived OnDataRecived;
    public static event DataReciveFailed OnDataFailedToRecive;

    public static Server instance
    {
        get
        {
            if (_instance == null)
            {
                // With no Server in the scene, FindObjectOfType returns null and the next line
                // throws.
                _instance = FindObjectOfType<Server>();
                DontDestroyOnLoad(_instance.gameObject);
                return _instance;

            }
            else
            {
                return _instance;
            }

        }


    }

    static Server _instance;

    void Awake()
    {
        if (_instance == null)
        {
            _instance = this;

            DontDestroyOnLoad(this);
        }
        else if (this != _instance)
        {
            Destroy(this.gameObject);

        }
    }

    bool _isDataRecived;

    public string serverUrl = "https://www.crosspromo.example/application/304";

    void Start()
    {
        WWW www = new WWW(serverUrl);
        StartCoroutine(WaitForRequest(www));
    }

    IEnumerator WaitForRequest(WWW www)
    {
        yield return www;

        // check for errors
        if (www.error == null)
        {
            Debug.Log("WWW Ok!: " + www.text);

            // Invalid JSON makes JObject.Parse throw, so neither the flag nor an event is set.
            _serverObject = JObject.Parse(www.text);

            _isDataRecived = true;
            if (OnDataRecived != null)
                OnDataRecived();
        }
        else
        {
           _isDataRecived = false;
            if (OnDataFailedToRecive != null)
                OnDataFailedToRecive();
            Debug.Log("WWW Error: " + www.error);
        }
    }
}
