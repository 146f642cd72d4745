/*
 * Shows a cross-promotion panel with one banner and two icons, each opening a link. When the
 * Server singleton has data, downloadNewImages compares the server's version with the stored one.
 * On a change, getAppData reads the links and image URLs and starts three downloads that show each
 * image and cache it as a PNG. Otherwise, or without server data, the cached PNGs are loaded.
 * showPanel becomes true once a banner is shown, and moreGames opens the panel only then.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;

public class CrossPromotionManager : MonoBehaviour
{
    public GameObject panel;

    public Image appImage;
    public Image iconOne;
    public Image iconTwo;
    public Image closeImage;

    /// <summary>
    /// Filled only from the server's App_url_1 to App_url_3 values, in downloadNewImages or
    /// getAppData.
    /// </summary>
    private string linkToOpen;
    private string linkToOpenIconOne;
    private string linkToOpenIconTwo;

    private string imageLink;
    private string iconOneLink;
    private string iconTwoLink;

    /// <summary>
    /// Server version from the last downloadNewImages call; downloadImage stores it under the
    /// "Version" key after a successful banner download.
    /// </summary>
    private int version;

    public GameObject noInternetPanel;

    /// <summary>
    /// True once a banner sprite is in place, from the cache or a download; moreGames and
    /// closePanel act on the panel only when it is set.
    /// </summary>
    private bool showPanel;

    private int launchCounter;

    private Texture2D appImageTexture;
    private Texture2D iconOneTexture;
    private Texture2D iconTwoTexture;

    private void Awake()
    {
        showPanel = false;

        // Persistent launch count: the first launch reads the default 1 and stores 2, the next
        // reads 2 and stores 3.
        launchCounter = PlayerPrefs.GetInt("launchCounter", 1);

        Debug.Log("Before if Condition Launch Counter: " + PlayerPrefs.GetInt("launchCounter", launchCounter));

        launchCounter++;

        PlayerPrefs.SetInt("launchCounter", launchCounter);

        Debug.Log("After if Condition Launch Counter: " + PlayerPrefs.GetInt("launchCounter", launchCounter));

    }

    // Start is called before the first frame update
    void Start()
    {
        // The events are static, so subscribing does not wait for the Server instance; the request
        // may already have ended, which the HasServerData checks below cover.
        Server.OnDataRecived += Server_OnDataRecived;
        Server.OnDataFailedToRecive += Server_OnDataFailedToRecive;

        // HasServerData is checked first so that downloadNewImages, which reads ServerObject, only
        // runs once data has arrived.
        if (Server.instance.HasServerData && downloadNewImages() == true)
        {

            getAppData();
            Debug.Log("Norrobex - Downloading New Images");
        }
        else if (Server.instance.HasServerData && downloadNewImages() == false)
        {
            loadFromMemory();
            Debug.Log("Norrobex - Loading Images from Memory");

        }
        else if (!Server.instance.HasServerData || downloadNewImages() == false)
        {

            // Without server data the short-circuit skips downloadNewImages, so only cached files
            // are used; the handlers below run the same choice again when the request ends.
            loadFromMemory();
            Debug.Log("Norrobex - Loading Images from Memory");
        }
    }

    private void Server_OnDataFailedToRecive()
    {
        // With no server data, loadImageFromMemory does not download a missing banner, so
        // showPanel stays false and moreGames shows the no-internet panel.
        loadFromMemory();
    }

    private void Server_OnDataRecived()
    {
        // Same choice as in Start, now that the request has ended; if loadFromMemory already ran
        // in Start, it runs again and replaces the textures it made.
        if (Server.instance.HasServerData && downloadNewImages() == true)
        {

            getAppData();
            Debug.Log("Norrobex - Downloading New Images");
        }
        else if (Server.instance.HasServerData && downloadNewImages() == false)
        {
            loadFromMemory();
            Debug.Log("Norrobex - Loading Images from Memory");

        }
        else if (!Server.instance.HasServerData || downloadNewImages() == false)
        {

            loadFromMemory();
            Debug.Log("Norrobex - Loading Images from Memory");
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void moreGames()
    {
        // The links are set only from server data, so without it there is nothing to open; the
        // no-internet panel is shown instead, and also when no banner is in place yet.
        if (Server.instance.HasServerData && showPanel == true)
        {
            panel.SetActive(true);
            iconOne.gameObject.SetActive(true);
            iconTwo.gameObject.SetActive(true);

        }
        else
        {
            noInternetPanel.SetActive(true);
        }

    }

    public void closePanel()
    {
        if (Server.instance.HasServerData && showPanel == true)
        {
            panel.SetActive(false);
        }

    }

    public void openLink()
    {
        // Opening the banner's link also closes the panel; the icon links below leave it open.
        Application.OpenURL(linkToOpen);
        panel.SetActive(false);
    }

    public void openIconOneLink()
    {
        Application.OpenURL(linkToOpenIconOne);
        
    }

    public void openIconTwoLink()
    {
        Application.OpenURL(linkToOpenIconTwo);
       
    }

    private bool downloadNewImages()
    {
        // int.Parse throws a FormatException if the value is not integer text, which ends the
        // calling method before any images are loaded.
        version = int.Parse(Server.instance.ServerObject["parameters"]["Version"].ToString());

        Debug.Log("Norrobex - Server Version is: " + version);

        // The stored version defaults to 1. On a fresh install, a server version of 1 therefore
        // reports no change, and loadFromMemory fetches the images itself when the banner file is
        // missing. Example: stored 1, server 3 gives true; downloadImage stores 3 once the banner
        // is cached, and the next call gives false.
        if (PlayerPrefs.GetInt("Version", 1) != version)
        {
            return true;
        }
        else
        {
            // The images then come from the cache, but the links are only in the server data.
            linkToOpen = Server.instance.ServerObject["parameters"]["App_url_1"].ToString();
            linkToOpenIconOne = Server.instance.ServerObject["parameters"]["App_url_2"].ToString();
            linkToOpenIconTwo = Server.instance.ServerObject["parameters"]["App_url_3"].ToString();
            return false;
        }
    }

    public void getAppData()
    {
        // Convert.ToBoolean accepts "True" or "False" in any letter case; other text throws a
        // FormatException. When false, nothing is read or downloaded, so showPanel and the stored
        // version stay as they were.
        if (System.Convert.ToBoolean(Server.instance.ServerObject["parameters"]["is_available"].ToString()))
        {
            Debug.Log("Norrobex - is available: " + System.Convert.ToBoolean(Server.instance.ServerObject["parameters"]["is_available"].ToString()));

            //First Panel App
            linkToOpen = Server.instance.ServerObject["parameters"]["App_url_1"].ToString();
            linkToOpenIconOne = Server.instance.ServerObject["parameters"]["App_url_2"].ToString();
            linkToOpenIconTwo = Server.instance.ServerObject["parameters"]["App_url_3"].ToString();

            imageLink = Server.instance.ServerObject["parameters"]["image_url_dropbox_1"].ToString();
            iconOneLink = Server.instance.ServerObject["parameters"]["image_url_dropbox_2"].ToString();
            iconTwoLink = Server.instance.ServerObject["parameters"]["image_url_dropbox_3"].ToString();

            // The string form of StartCoroutine passes the URL as the one argument. The three
            // downloads run independently and may finish in any order; only the banner's result
            // changes showPanel and the stored version.
            StartCoroutine("downloadImage", imageLink);
            StartCoroutine("downloadIconOne", iconOneLink);
            StartCoroutine("downloadIconTwo", iconTwoLink);
        }
        else
        {
            Debug.Log("Norrobex - is available: " + System.Convert.ToBoolean(Server.instance.ServerObject["parameters"]["is_available"].ToString()));
        }
    }

    IEnumerator downloadImage(string url)
    {
        WWW www = new WWW(url);

        yield return www;
        if (www.error == null)
        {
            // A pivot of (0, 0) puts the sprite's origin at its bottom-left corner; the rectangle
            // covers the whole downloaded texture.
            appImage.sprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0, 0));
            saveImage(www.texture);
            // Stored only now, so that a failed download is tried again on the next launch.
            PlayerPrefs.SetInt("Version", version);
            showPanel = true;
            Debug.Log("CB Image is Download");

        }
    }

    IEnumerator downloadIconOne(string url)
    {
        WWW www = new WWW(url);

        yield return www;
        // An icon's failure is silent and does not affect showPanel or the stored version.
        if (www.error == null)
        {
            iconOne.sprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0, 0));
            saveIconOne(www.texture);

        }
    }

    IEnumerator downloadIconTwo(string url)
    {
        WWW www = new WWW(url);

        yield return www;
        if (www.error == null)
        {
            iconTwo.sprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0, 0));
            saveIconTwo(www.texture);

        }
    }

    void saveImage(Texture2D tex)
    {
        byte[] bytes = tex.EncodeToPNG();
        // Each image has a fixed file name under persistentDataPath, so a new download overwrites
        // the cached one; the PNG is re-encoded from the texture, not copied from the downloaded
        // bytes.
        File.WriteAllBytes(Application.persistentDataPath + "/appimage.png", bytes);
    }

    void saveIconOne(Texture2D tex)
    {
        byte[] bytes = tex.EncodeToPNG();
        File.WriteAllBytes(Application.persistentDataPath + "/iconone.png", bytes);
    }

    void saveIconTwo(Texture2D tex)
    {
        byte[] bytes = tex.EncodeToPNG();
        File.WriteAllBytes(Application.persistentDataPath + "/icontwo.png", bytes);
    }

    private void loadFromMemory()
    {
        loadImageFromMemory();
        loadIconOneFromMemory();
        loadIconTwoFromMemory();
    }

    void loadImageFromMemory()
    {
        if (File.Exists(Application.persistentDataPath + "/appimage.png"))
        {
            byte[] fileData = File.ReadAllBytes(Application.persistentDataPath + "/appimage.png");

            // This can run more than once, from Start and from a server event, so the previous
            // texture is destroyed before a new one replaces it.
            if (appImageTexture != null)
                Destroy(appImageTexture);
            // LoadImage replaces the 400 by 250 size with the file's own size; a 600 by 300 PNG
            // gives a 600 by 300 texture and sprite.
            appImageTexture = new Texture2D(400, 250);
            appImageTexture.LoadImage(fileData);

            appImage.sprite = Sprite.Create(appImageTexture, new Rect(0, 0, appImageTexture.width, appImageTexture.height), new Vector2(0, 0));
            Debug.Log("Norrobex - Loading App Image");

            showPanel = true;
        }
        else
        {
            Debug.Log("Norrobex - App Image does not exists");
            // With no cached banner, this falls back to fetching everything from the server data,
            // once it has arrived; the OnDataRecived handler comes back here when it does.
            if (Server.instance.HasServerData)
                getAppData();
        }
    }

    void loadIconOneFromMemory()
    {
        if(File.Exists(Application.persistentDataPath + "/iconone.png"))
        {
            byte[] fileData = File.ReadAllBytes(Application.persistentDataPath + "/iconone.png");

            if (iconOneTexture != null)
                Destroy(iconOneTexture);
            iconOneTexture = new Texture2D(50, 50);
            iconOneTexture.LoadImage(fileData);

            iconOne.sprite = Sprite.Create(iconOneTexture, new Rect(0, 0, iconOneTexture.width, iconOneTexture.height), new Vector2(0, 0));
            Debug.Log("Norrobex - Loading icon one");
        }
        else
        {
            // A missing icon is not downloaded here; only a missing banner leads to getAppData.
            Debug.Log("Norrobex - icon one does not exists");
        }
    }

    void loadIconTwoFromMemory()
    {
        if(File.Exists(Application.persistentDataPath + "/icontwo.png"))
        {
            byte[] fileData = File.ReadAllBytes(Application.persistentDataPath + "/icontwo.png");

            if (iconTwoTexture != null)
                Destroy(iconTwoTexture);
            iconTwoTexture = new Texture2D(50, 50);
            iconTwoTexture.LoadImage(fileData);

            iconTwo.sprite = Sprite.Create(iconTwoTexture, new Rect(0, 0, iconTwoTexture.width, iconTwoTexture.height), new Vector2(0, 0));
            Debug.Log("Norrobex - Loading icon two");
        }
        else
        {
            Debug.Log("Norrobex - icon two does not exists");
        }
    }
}
