// Does Unity's part: builds the scene, runs frames, turns typed commands into button clicks and prints what the
// screen shows. Arguments: the server address (Server's default without one) and the data folder (default Data).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

// Wires up a Server, a CrossPromotionManager with two hidden panels and three image slots, and a
// button carrying RotatingIconAnimation. It then alternates between reading a command from
// standard input and running frames until the coroutines settle.
Application.persistentDataPath = Directory.CreateDirectory(args.Length > 1 ? args[1] : "Data").FullName;

Server server = new GameObject("Server").AddComponent<Server>();
if (args.Length > 0)
{
    // Without an argument, the Server keeps its own serverUrl value.
    server.serverUrl = args[0];
}
GameObject button = new GameObject("More Games");
button.AddComponent<RotatingIconAnimation>();
CrossPromotionManager manager = new GameObject("Cross Promotion").AddComponent<CrossPromotionManager>();
manager.panel = new GameObject("Panel");
manager.panel.SetActive(false);
manager.noInternetPanel = new GameObject("No Internet Panel");
manager.noInternetPanel.SetActive(false);
manager.appImage = image("App Image", true);
manager.iconOne = image("Icon One", false);
manager.iconTwo = image("Icon Two", false);

Dictionary<string, Action> buttons = new Dictionary<string, Action>
{
    ["more"] = manager.moreGames,
    ["close"] = manager.closePanel,
    ["open"] = manager.openLink,
    ["icon1"] = manager.openIconOneLink,
    ["icon2"] = manager.openIconTwoLink,
};

// Frames run once before any command, so each behaviour's Start has already run and a first screen
// line is printed.
runFrames();
string command;
while ((command = Console.ReadLine()) != null)
{
    // Trim drops a trailing carriage return or spaces. An unknown command clicks nothing but still
    // runs frames and prints a screen line.
    if (buttons.TryGetValue(command.Trim(), out Action click))
    {
        click();
    }
    runFrames();
}

Image image(string name, bool active)
{
    GameObject gameObject = new GameObject(name);
    gameObject.SetActive(active);
    return gameObject.AddComponent<Image>();
}

// About 60 frames a second, until no coroutine waits, then one screen line.
void runFrames()
{
    // deltaTime is the real time since the previous frame, sleep included, so about 0.016 s or
    // more. The do-while runs at least one frame even when no coroutine waits.
    Stopwatch clock = Stopwatch.StartNew();
    do
    {
        Thread.Sleep(16);
        MonoBehaviour.RunFrame((float)clock.Elapsed.TotalSeconds);
        clock.Restart();
    }
    while (MonoBehaviour.CoroutinesWaiting);

    Console.WriteLine("screen: panel " + onOff(manager.panel) + ", icons " + onOff(manager.iconOne.gameObject) + "/" + onOff(manager.iconTwo.gameObject)
        + ", no connection " + onOff(manager.noInternetPanel) + ", banner " + size(manager.appImage) + ", icon one " + size(manager.iconOne)
        + ", icon two " + size(manager.iconTwo) + ", button scale " + button.transform.localScale.x.ToString("0.00"));
}

string onOff(GameObject gameObject)
{
    return gameObject.activeSelf ? "on" : "off";
}

string size(Image image)
{
    // A sprite's size comes from its texture, for example "400x250"; it reads "none" while no
    // sprite is set.
    return image.sprite == null ? "none" : image.sprite.texture.width + "x" + image.sprite.texture.height;
}
