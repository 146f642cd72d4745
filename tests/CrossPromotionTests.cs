using System;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

// Runs the example as the program itself joins the scripts, against a server answer and images written as files.
public class CrossPromotionTests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own empty folder and
    /// starts as a fresh install.
    /// </summary>
    readonly string folder = Directory.CreateTempSubdirectory().FullName;

    // All that the last run printed.
    string output;

    /// <summary>
    /// is_available goes out as a string. banner can name a missing file, and answer replaces the
    /// whole JSON text, for example "&lt;html&gt;".
    /// </summary>
    string serve(object version, string available = "True", string banner = "banner.png", string answer = null)
    {
        string server = Directory.CreateDirectory(Path.Combine(folder, "server")).FullName;
        foreach (string png in new[] { "banner.png", "iconone.png", "icontwo.png" })
        {
            File.Copy(Path.Combine(AppContext.BaseDirectory, png), Path.Combine(server, png), true);
        }
        JObject parameters = new JObject
        {
            ["Version"] = JToken.FromObject(version),
            ["is_available"] = available,
            ["App_url_1"] = "https://apps.example/one",
            ["App_url_2"] = "https://apps.example/two",
            ["App_url_3"] = "https://apps.example/three",
            ["image_url_dropbox_1"] = new Uri(Path.Combine(server, banner)).AbsoluteUri,
            ["image_url_dropbox_2"] = new Uri(Path.Combine(server, "iconone.png")).AbsoluteUri,
            ["image_url_dropbox_3"] = new Uri(Path.Combine(server, "icontwo.png")).AbsoluteUri,
        };
        File.WriteAllText(Path.Combine(server, "304"), answer ?? new JObject { ["parameters"] = parameters }.ToString());
        return new Uri(Path.Combine(server, "304")).AbsoluteUri;
    }

    // Returns the screen lines, the OpenURL lines and the launch counter lines, in the order printed.
    string[] run(string serverUrl, params string[] commands)
    {
        string[] arguments = { Path.Combine(AppContext.BaseDirectory, "Example.dll"), serverUrl, Path.Combine(folder, "data") };
        ProcessStartInfo start = new ProcessStartInfo("dotnet", arguments) { RedirectStandardInput = true, RedirectStandardOutput = true };
        using Process process = Process.Start(start);
        // Closing standard input makes ReadLine return null, so the program exits after the frames
        // of the last command.
        process.StandardInput.Write(string.Join("\n", commands) + "\n");
        process.StandardInput.Close();
        // Reading all output before WaitForExit keeps the child from blocking on a full output
        // pipe.
        output = process.StandardOutput.ReadToEnd();
        string[] lines = output.Split('\n', StringSplitOptions.RemoveEmptyEntries);
        process.WaitForExit();
        return Array.FindAll(lines, line => line.StartsWith("screen:") || line.StartsWith("OpenURL:") || line.StartsWith("After"));
    }

    /// <summary>
    /// Compared as a prefix, since the button scale at the end of the line depends on timing.
    /// </summary>
    const string shown = "screen: panel on, icons on/on, no connection off, banner 400x250, icon one 50x50, icon two 64x64";

    [Fact]
    public void firstLaunchDownloadsAndCachesTheImagesThenSecondLaunchLoadsThem()
    {
        string serverUrl = serve(3);
        string[] lines = run(serverUrl, "more", "icon1", "icon2", "open");
        // The kept lines are: the counter line first, the startup screen at 1, then one screen per
        // command. Each icon or open click's OpenURL comes just before its screen, so "more" is at
        // 2, the OpenURLs at 3, 5 and 7, and the screen after "open" at 8.
        Assert.Equal("After if Condition Launch Counter: 2", lines[0]);
        Assert.StartsWith(shown, lines[2]);
        Assert.Equal(new[] { "OpenURL: https://apps.example/two", "OpenURL: https://apps.example/three", "OpenURL: https://apps.example/one" }, new[] { lines[3], lines[5], lines[7] });
        Assert.StartsWith(shown, lines[6]);
        Assert.StartsWith("screen: panel off", lines[8]);
        foreach (string png in new[] { "appimage.png", "iconone.png", "icontwo.png" })
        {
            Assert.True(File.Exists(Path.Combine(folder, "data", png)), png);
        }

        // With the server's PNGs deleted, the second run can only show the images cached in the
        // data folder.
        Array.ForEach(Directory.GetFiles(Path.Combine(folder, "server"), "*.png"), File.Delete);
        lines = run(serverUrl, "more", "open");
        Assert.Equal("After if Condition Launch Counter: 3", lines[0]);
        Assert.StartsWith(shown, lines[2]);
        Assert.Equal("OpenURL: https://apps.example/one", lines[3]);
    }

    [Fact]
    public void closeHidesThePanel()
    {
        string[] lines = run(serve(3), "more", "close");
        Assert.StartsWith(shown, lines[2]);
        Assert.StartsWith("screen: panel off", lines[3]);
    }

    [Fact]
    public void versionOneOnAFreshInstallStillDownloads()
    {
        Assert.StartsWith(shown, run(serve(1), "more")[2]);
    }

    [Theory]
    [InlineData("unreachable")]
    [InlineData("not json")]
    [InlineData("not available")]
    [InlineData("banner fails")]
    public void moreShowsTheNoConnectionPanelWhenThereIsNoPromotion(string failure)
    {
        string serverUrl = failure switch
        {
            "unreachable" => new Uri(Path.Combine(folder, "missing", "304")).AbsoluteUri,
            "not json" => serve(3, answer: "<html>"),
            "not available" => serve(3, available: "False"),
            _ => serve(3, banner: "missing.png"),
        };
        // Index 2 is the screen after "more", following the counter line and the startup screen.
        Assert.StartsWith("screen: panel off, icons off/off, no connection on", run(serverUrl, "more")[2]);
        // Start, and a failed request, find no cached banner and no server data to fetch it with.
        Assert.DoesNotContain("NullReferenceException", output);
    }
}
