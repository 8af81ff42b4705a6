/*
 * Installs a Python-based tool on 64-bit Windows. After an optional console confirmation, it
 * unpacks an embedded zip into a fresh per-run folder and downloads a package-manager wheel, which
 * is accepted only if its SHA-256 matches the pinned digest. It then extracts the executable from
 * the wheel, creates a virtual environment once, and runs the unpacked setup script with that
 * environment's interpreter. Main turns any failure, including a nonzero child exit from Run, into
 * exit code 1.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Text;

class VoiceSetup
{
    const string Wheel = "https://files.pythonhosted.org/packages/c6/3b/0c1e2fe29bb0d87f6ba80b278c70f1d6b773646b548c56e8c99c5e48ac4c/uv-0.13.15-py3-none-win_amd64.whl";
    const string Digest = "6183584b554ee33119f58fde4fb7b30bbabc31515a8b4f6bcc7933dc9810c97b";

    static void Run(string file, params string[] argv)
    {
        // Each argument is wrapped in double quotes so paths with spaces stay single arguments,
        // e.g. ("venv", "C:\a b") becomes "venv" "C:\a b".
        var info = new ProcessStartInfo(file, "\"" + String.Join("\" \"", argv) + "\"");
        info.UseShellExecute = false;
        using (var process = Process.Start(info)) { process.WaitForExit(); if (process.ExitCode != 0) throw new Exception("설치 단계 실패 · " + Path.GetFileName(file)); }
    }

    static int Main(string[] args)
    {
        Console.OutputEncoding = new UTF8Encoding(false);
        // Smoke mode needs exactly one argument, --smoke, and then the install goes beside the
        // executable with no console prompts.
        bool smoke = args.Length == 1 && args[0] == "--smoke";
        try {
            if (!Environment.Is64BitOperatingSystem) throw new Exception("Windows x64가 필요합니다.");
            string target = smoke ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "setup-test") : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PelriTro", "VoiceBeta");
            Console.WriteLine("PelriTro Voice Beta  /  Windows x64");
            Console.WriteLine("설치 위치  " + target);
            Console.WriteLine("인터넷에서 엔진과 모델을 내려받습니다. 영상은 업로드하지 않습니다.");
            // Only a reply of q in any case cancels with exit 0; an empty line or other text
            // proceeds.
            if (!smoke) { Console.Write("설치하려면 Enter, 취소하려면 Q를 누르고 Enter를 누르세요. "); if (String.Equals(Console.ReadLine(), "q", StringComparison.OrdinalIgnoreCase)) return 0; }
            Directory.CreateDirectory(target);
            // Child processes inherit these variables, keeping the interpreter and cache under
            // target and clearing outside Python path settings.
            Environment.SetEnvironmentVariable("UV_PYTHON_INSTALL_DIR", Path.Combine(target, "python"));
            Environment.SetEnvironmentVariable("UV_CACHE_DIR", Path.Combine(target, "cache"));
            Environment.SetEnvironmentVariable("PYTHONUTF8", "1");
            Environment.SetEnvironmentVariable("PYTHONHOME", null);
            Environment.SetEnvironmentVariable("PYTHONPATH", null);
            // A new GUID folder per run means extraction and ExtractToFile never meet files left
            // by earlier runs, which would make them throw.
            string temp = Path.Combine(target, "installer", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(temp);
            using (Stream source = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("voice.zip")) using (var archive = new ZipArchive(source)) archive.ExtractToDirectory(temp);
            Console.WriteLine("설치 도구 다운로드 및 무결성 확인 중…");
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            byte[] wheel; using (var client = new WebClient()) wheel = client.DownloadData(Wheel);
            // BitConverter yields "AB-CD-…", so dashes are removed and the text lowercased to
            // match Digest's format.
            using (var hash = SHA256.Create()) if (BitConverter.ToString(hash.ComputeHash(wheel)).Replace("-", "").ToLowerInvariant() != Digest) throw new Exception("설치 도구 검증 실패");
            string uv = Path.Combine(temp, "uv.exe");
            using (var archive = new ZipArchive(new MemoryStream(wheel))) archive.GetEntry("uv-0.13.15.data/scripts/uv.exe").ExtractToFile(uv);
            string venv = Path.Combine(target, ".venv"), python = Path.Combine(venv, "Scripts", "python.exe");
            // An existing interpreter means the environment is reused on reinstall.
            if (!File.Exists(python)) Run(uv, "venv", "--no-config", "--managed-python", "--python", "3.13.18", venv);
            string script = Path.Combine(temp, "setup_voice.py");
            // The script gets the install folder and the uv path it can call.
            if (smoke) Run(python, script, target, uv, "--smoke"); else Run(python, script, target, uv);
            return 0;
        } catch (Exception error) { Console.Error.WriteLine(error.Message); if (!smoke) { Console.WriteLine("오류를 확인한 뒤 Enter를 누르세요."); Console.ReadLine(); } return 1; }
    }
}
