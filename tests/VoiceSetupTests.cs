// Starts the built VoiceSetup.exe under mono as a user does, with the data folder in a fresh
// temp folder and the reply on standard input. The download fails here, so installs end in exit 1.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

public class VoiceSetupTests
{
    /// <summary>
    /// Resolved from the test output folder four levels up into the src build output, so the tests
    /// run the freshly built exe.
    /// </summary>
    static readonly string Exe = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../src/bin/Debug/net48/VoiceSetup.exe"));
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own empty temp folder.
    /// </summary>
    readonly string data = Directory.CreateTempSubdirectory().FullName;

    (int code, string output, string error) Start(string argument, string reply)
    {
        // The exe path is quoted so spaces survive, and the argument is appended unquoted.
        var info = new ProcessStartInfo("mono", "\"" + Exe + "\" " + argument) { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
        // Both variables point into the temp folder, so the default install location lands under
        // it.
        info.Environment["XDG_DATA_HOME"] = data;
        info.Environment["HOME"] = data;
        using var process = Process.Start(info);
        if (reply != null) process.StandardInput.Write(reply);
        // Closing stdin gives the program end-of-input, so a prompt with no reply cannot wait
        // forever.
        process.StandardInput.Close();
        // Stderr is read in the background while stdout is read to its end, so neither pipe fills
        // up and stalls the child.
        var error = process.StandardError.ReadToEndAsync();
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output, error.Result);
    }

    /// <summary>
    /// Single throws unless exactly one setup_voice.py sits under target/installer, and its folder
    /// name must be 32 lowercase hex characters.
    /// </summary>
    static void AssertUnpacked(string target) =>
        Assert.Matches("^[0-9a-f]{32}$", Path.GetFileName(Path.GetDirectoryName(Directory.GetFiles(Path.Combine(target, "installer"), "setup_voice.py", SearchOption.AllDirectories).Single())));

    [Fact]
    public void ReplyQCancelsBeforeAnythingIsCreated()
    {
        var (code, output, _) = Start("", "q\n");
        Assert.Equal(0, code);
        Assert.Contains("PelriTro Voice Beta  /  Windows x64", output);
        Assert.Contains("설치 위치  " + Path.Combine(data, "PelriTro", "VoiceBeta"), output);
        Assert.Empty(Directory.GetFileSystemEntries(data));
    }

    [Fact]
    public void EnterUnpacksTheScriptAndReportsTheFailedDownload()
    {
        var (code, output, error) = Start("", "\n");
        Assert.Equal(1, code);
        AssertUnpacked(Path.Combine(data, "PelriTro", "VoiceBeta"));
        Assert.NotEmpty(error.Trim());
        Assert.Contains("오류를 확인한 뒤 Enter를 누르세요.", output);
    }

    [Fact]
    public void SmokeInstallsBesideTheExeWithoutPrompts()
    {
        string target = Path.Combine(Path.GetDirectoryName(Exe), "setup-test");
        // The old folder is removed first, so files from an earlier run cannot pass
        // AssertUnpacked.
        if (Directory.Exists(target)) Directory.Delete(target, true);
        var (code, output, _) = Start("--smoke", null);
        Assert.Equal(1, code);
        Assert.Contains("설치 위치  " + target, output);
        // Smoke mode must never wait for a key press.
        Assert.DoesNotContain("Enter", output);
        AssertUnpacked(target);
    }
}
