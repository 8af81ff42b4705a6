# Runs with the interpreter of the environment that VoiceSetup created. It installs the engine
# listed in requirements.txt with the uv it was given, then downloads the speech model into the
# install folder. A failing step ends the script with a nonzero exit, which VoiceSetup reports.
import importlib, os, subprocess, sys

target, uv = sys.argv[1], sys.argv[2]
smoke = sys.argv[3:] == ["--smoke"]
requirements = os.path.join(os.path.dirname(os.path.abspath(__file__)), "requirements.txt")
subprocess.run([uv, "pip", "install", "--python", sys.executable, "-r", requirements], check=True)
# The package was installed a moment ago by this same process, so the import finders are reset.
importlib.invalidate_caches()
import faster_whisper
# Smoke mode takes the tiny model so a test install stays quick.
model = faster_whisper.download_model("tiny" if smoke else "small", output_dir=os.path.join(target, "models"))
print("모델 위치  " + model)
