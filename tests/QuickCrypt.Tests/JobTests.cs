/*
 * Runs the program's jobs end to end through its real forms: each test writes Config.xml, builds
 * MainForm or Config, and clicks buttons while Answering's timer records and closes every modal
 * window the job opens. The constructor puts the stubs folder first on PATH and creates a
 * container file, and Dispose removes the forms, the config file and any drive folder. A drive
 * letter such as "Q:" becomes a folder of that name under the current directory, so mounting is
 * checked with Directory.Exists. The tests share files, environment variables and
 * Application.OpenForms, which is why the assembly turns off parallel runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using QuickCrypt;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The four jobs through the program's own forms, with Config.xml beside the test host (the
/// program's Application.StartupPath) and the stand-ins from stubs/ as TrueCrypt and Explorer.
/// </summary>
public class JobTests : IDisposable
{
    static readonly string ConfigFile = Path.Combine(Application.StartupPath, "Config.xml");
    /// <summary>
    /// Resolved once per run from the test binaries' folder upward.
    /// </summary>
    static readonly string Stubs = FindStubs(AppDomain.CurrentDomain.BaseDirectory);
    static readonly string Container = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "box.tc");
    /// <summary>
    /// Path.Combine keeps "Q:" as a plain folder name here, so this is the folder the tests expect
    /// to appear once "Q:" is mounted.
    /// </summary>
    static readonly string Drive = Path.Combine(Environment.CurrentDirectory, "Q:");

    static string FindStubs(string folder)
    {
        // Climbs one parent folder per call until a folder holds "stubs"; the '/' trim and the ':'
        // PATH separator below assume Unix-style paths.
        return Directory.Exists(Path.Combine(folder, "stubs")) ? Path.Combine(folder, "stubs") : FindStubs(Path.GetDirectoryName(folder.TrimEnd('/')));
    }

    public JobTests()
    {
        Environment.SetEnvironmentVariable("STUB_DRIVES", Environment.CurrentDirectory);
        // xUnit builds a new instance for every test, so this prefix check keeps the stubs folder
        // from being prepended again and again.
        if (!Environment.GetEnvironmentVariable("PATH").StartsWith(Stubs))
            Environment.SetEnvironmentVariable("PATH", Stubs + ":" + Environment.GetEnvironmentVariable("PATH"));
        // Recreated for every test so each one mounts the same fresh container.
        File.WriteAllText(Container, "secret");
    }

    public void Dispose()
    {
        // Copied with ToList because disposing a form removes it from OpenForms while the loop
        // runs; this leaves the next test with no open forms.
        foreach (Form form in Application.OpenForms.Cast<Form>().ToList()) form.Dispose();
        File.Delete(ConfigFile);
        File.Delete(Path.Combine(Environment.CurrentDirectory, ".stub-drives"));
        if (Directory.Exists(Drive)) Directory.Delete(Drive, true);
    }

    static void WriteConfig(string truePath, string imageFile, string drive, string closeOnDecrypt)
    {
        // Values go in unescaped, and an empty string yields an empty element, which
        // Crypt_UnconfiguredOpensConfig relies on.
        File.WriteAllText(ConfigFile, "<config><ThueImagePath>" + truePath + "</ThueImagePath><ImageFile>" + imageFile
            + "</ImageFile><Drive4Img>" + drive + "</Drive4Img><CloseOnDecrypt>" + closeOnDecrypt + "</CloseOnDecrypt></config>");
    }

    /// <summary>
    /// Runs a job while a timer answers the modal windows it opens: each message box's text is
    /// noted and the box closed; each Config dialog is noted as "Config", handed to onConfig and
    /// closed if still open; any other window is noted by its title and closed (cancelled). What
    /// onConfig throws is thrown again once the job is done.
    /// </summary>
    static List<string> Answering(Action job, Action<Config> onConfig = null)
    {
        var seen = new List<string>();
        var handled = new HashSet<Form>();
        Exception failure = null;
        // The message box form's own Text is not the message, so the message is read from this
        // non-public field of the nested form type.
        var text = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic)
            .GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
        using (var timer = new Timer { Interval = 50 })
        {
            // The job below runs on this same thread, so ticks fire only while a modal dialog
            // pumps messages, and each visible modal form is taken once thanks to handled.Add.
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible && handled.Add(f)).ToList())
                {
                    var config = form as Config;
                    seen.Add(config != null ? "Config" : text.DeclaringType.IsInstanceOfType(form) ? (string)text.GetValue(form) : form.Text);
                    try { if (config != null && onConfig != null) onConfig(config); }
                    catch (Exception e) { failure = failure ?? e; }
                    // onConfig may already have closed the dialog, for example by clicking Save.
                    if (!form.IsDisposed && form.Visible) form.Close();
                }
            };
            timer.Start();
            job();
        }
        // Thrown after the using block, so the timer is stopped and disposed first.
        if (failure != null) throw failure;
        return seen;
    }

    static T Get<T>(Form form, string name) where T : Control
    {
        // Looks only at the form's direct children by Name; a missing name gives null.
        return (T)form.Controls[name];
    }

    static MainForm Shown(MainForm main)
    {
        main.Show();
        // Lets the Show-time events run before the test clicks anything.
        Application.DoEvents();
        return main;
    }

    [Fact]
    public void Start_ReadsTheFourSettings()
    {
        WriteConfig(@"C:\Tools", @"C:\data\box.tc", "F:", "false");
        MainForm main = null;
        Assert.Empty(Answering(() => main = new MainForm()));
        Assert.Equal("F:", main.path);
        // The executable path is the configured folder with "\truecrypt.exe" appended.
        Assert.Equal(@"C:\Tools\truecrypt.exe", main.TrueCryptEXE);
        Assert.Equal(@"C:\data\box.tc", main.CryptDataFileName);
        Assert.Equal("false", main.CloseOnDeCrypt);
    }

    [Fact]
    public void Start_MissingSettingOpensConfig()
    {
        File.WriteAllText(ConfigFile, "<config><ThueImagePath>/t</ThueImagePath><ImageFile>/b.tc</ImageFile><Drive4Img>F:</Drive4Img></config>");
        MainForm main = null;
        var seen = Answering(() => main = new MainForm());
        // The error box comes first, then the Config dialog the program opens after it.
        Assert.Equal(new[] { "Incorrect XML was newly created\nPlease Reconfigure", "Config" }, seen);
        Assert.Equal("", main.path);
    }

    [Fact]
    public void Configure_LoadsAndSavesTheFourSettings()
    {
        WriteConfig("/old", "/old/box.tc", "E:", "false");
        var main = new MainForm();
        Answering(main.OpenConfig, config =>
        {
            Assert.Equal("/old", Get<TextBox>(config, "textBoxTruePath").Text);
            Assert.Equal("/old/box.tc", Get<TextBox>(config, "textBoxImgPath").Text);
            Assert.Equal("E:", Get<ComboBox>(config, "comboBoxDrive").Text);
            Assert.False(Get<CheckBox>(config, "checkBoxDecrypt").Checked);
            Get<TextBox>(config, "textBoxTruePath").Text = Stubs;
            Get<TextBox>(config, "textBoxImgPath").Text = Container;
            Get<ComboBox>(config, "comboBoxDrive").Text = "Q:";
            Get<CheckBox>(config, "checkBoxDecrypt").Checked = true;
            Get<Button>(config, "buttonSave").PerformClick();
        });
        // The backslash join holds even on Unix, matching the program's own concatenation.
        Assert.Equal(Stubs + @"\truecrypt.exe", main.TrueCryptEXE);
        Assert.Equal(Container, main.CryptDataFileName);
        Assert.Equal("Q:", main.path);
        Assert.Equal("true", main.CloseOnDeCrypt);

        // Cancelled browse dialogs keep the paths already there.
        var again = new Config();
        again.Show();
        // The browse dialog is the last window the click opens; its title is what Last() returns,
        // and closing it cancels the browse.
        Assert.Equal("select any folder", Answering(Get<Button>(again, "ButSearchTruePath").PerformClick).Last());
        Assert.Equal("selected a new file", Answering(Get<Button>(again, "ButSearchImgPath").PerformClick).Last());
        Assert.Equal(Stubs, Get<TextBox>(again, "textBoxTruePath").Text);
        Assert.Equal(Container, Get<TextBox>(again, "textBoxImgPath").Text);
    }

    [Fact]
    public void Configure_BrokenFileIsRecreatedEmpty()
    {
        File.WriteAllText(ConfigFile, "<config><ThueImagePath>");
        // Truncated XML makes the Config constructor show the error box and write a fresh file.
        Assert.Equal(new[] { "Incorrect XML was newly created\nPlease Reconfigure" }, Answering(() => new Config()));
        var doc = new System.Xml.XmlDocument();
        doc.Load(ConfigFile);
        // Every one of the four elements must exist and be empty in the rewritten file.
        Assert.Equal(new[] { "ThueImagePath", "ImageFile", "Drive4Img", "CloseOnDecrypt" },
            doc.DocumentElement.ChildNodes.Cast<System.Xml.XmlNode>().Where(n => n.InnerText == "").Select(n => n.Name));
    }

    [Fact]
    public void Crypt_MountsTheContainerAndOpensExplorer()
    {
        WriteConfig(Stubs, Container, "Q:", "false");
        var main = Shown(new MainForm());
        var crypt = Get<Button>(main, "button1");
        Assert.Empty(Answering(crypt.PerformClick));
        Assert.True(Directory.Exists(Drive));
        // A successful mount leaves the Crypt button disabled.
        Assert.False(crypt.Enabled);
    }

    [Fact]
    public void Crypt_FailedMountSaysErrorLoading()
    {
        WriteConfig(Stubs, Container + ".missing", "Q:", "false");
        var main = Shown(new MainForm());
        var crypt = Get<Button>(main, "button1");
        Assert.Equal(new[] { "Error loading" }, Answering(crypt.PerformClick));
        Assert.True(crypt.Enabled);

        main.TrueCryptEXE = Path.Combine(Stubs, "missing.exe");
        // With the executable gone, the program reports the missing file and then still shows the
        // general loading error.
        Assert.Equal(new[] { "TrueImage.exe can not be found", "Error loading" }, Answering(crypt.PerformClick));
        Assert.False(Directory.Exists(Drive));
    }

    [Fact]
    public void Crypt_MountedDriveSaysAlreadyMounted()
    {
        WriteConfig(Stubs, Container, "Q:", "false");
        // A folder already present at the drive path reads as a mounted drive.
        Directory.CreateDirectory(Drive);
        var main = Shown(new MainForm());
        Assert.Equal(new[] { "Drive already mounted" }, Answering(Get<Button>(main, "button1").PerformClick));
        // The test expects the .stub-drives file not to be created when the drive is already
        // there.
        Assert.False(File.Exists(Path.Combine(Environment.CurrentDirectory, ".stub-drives")));
    }

    [Fact]
    public void Crypt_UnconfiguredOpensConfig()
    {
        WriteConfig("", "", "", "");
        var main = Shown(new MainForm());
        // Empty settings stop the job before any mount, so the Crypt button stays enabled.
        Assert.Equal(new[] { "Required data is not configured correctly", "Config" }, Answering(Get<Button>(main, "button1").PerformClick));
        Assert.True(Get<Button>(main, "button1").Enabled);
    }

    [Fact]
    public void DeCrypt_DismountsAndEnablesCrypt()
    {
        WriteConfig(Stubs, Container, "Q:", "false");
        var main = Shown(new MainForm());
        var crypt = Get<Button>(main, "button1");
        Answering(crypt.PerformClick);
        string truecrypt = main.TrueCryptEXE;
        main.TrueCryptEXE = Path.Combine(Stubs, "missing.exe");
        // A failed dismount must leave Crypt disabled, because the drive is still mounted.
        Assert.Equal(new[] { "TrueImage.exe can not be found" }, Answering(Get<Button>(main, "button2").PerformClick));
        Assert.False(crypt.Enabled);
        main.TrueCryptEXE = truecrypt;
        Get<Button>(main, "button2").PerformClick();
        // Dismount may finish after the click returns, so this polls up to 100 × 50 ms, about five
        // seconds, for the folder to disappear.
        for (int i = 0; i < 100 && Directory.Exists(Drive); i++) System.Threading.Thread.Sleep(50);
        Assert.False(Directory.Exists(Drive));
        Assert.True(crypt.Enabled);
        // CloseOnDecrypt is "false", so the main form must stay visible after decrypting.
        Assert.True(main.Visible);
    }
}
