#!/bin/bash
# Builds the patcher, then runs it under mono as a user would, one case a job, in registries of
# its own (MONO_REGISTRY_PATH) and with Enter pressed at its prompts.
cd "$(dirname "$0")/.." || exit 1
dotnet build -nologo -v q || exit 1
exe=$PWD/bin/Debug/net48/Unity11hotfixPatcher.exe
passed=0 failed=0
check() { # NAME TEST: counts the case, and shows the output of a failed one
  if eval "$2"; then passed=$((passed + 1)); echo "ok: $1"; else failed=$((failed + 1)); echo "FAILED: $1"; echo "$out"; fi
}
patcher() { # FOLDER: runs the exe from FOLDER, pressing Enter twice
  out=$(cd "$1" && printf '\n\n' | mono "$exe" 2>&1); rc=$?
}
has() { grep -Fqx -- "$1" <<< "$out"; }

export MONO_REGISTRY_PATH=$(mktemp -d)
stubs/unitypro-install S /opt/unity-s
stubs/unitypro-install L /opt/unity-l
Path=/usr/local/bin patcher stubs
check "patch: the first edition's folder goes first on the installer's Path" \
  'has "New path :/opt/unity-l;/usr/local/bin" && has "Hotfix installer stand-in, Path=/opt/unity-l;/usr/local/bin"'

patcher tests
check "installer not in the current folder: the exception is printed and the exit is non-zero" \
  '[[ $rc != 0 && $out == *"Win32Exception"* ]]'

export MONO_REGISTRY_PATH=$(mktemp -d)
patcher stubs
check "no edition registered: nothing is installed" \
  '[[ $out == "Unity Pro Installation not found"* && $out != *stand-in* ]]'

user=$(mktemp -d)
export MONO_REGISTRY_PATH=$user/registry
stubs/unitypro-install L /opt/unity-l
cp "$exe" stubs/UnityPro_V110_HF_PES_Adaptation2.exe "$user"
chmod -R a+rwX "$user"
out=$(cd "$user" && setpriv --reuid=nobody --regid=nogroup --clear-groups mono "$user/${exe##*/}" < /dev/null 2>&1); rc=$?
check "not administrator: relaunches itself instead of patching" \
  '[[ $rc == 0 && $out == *"Usage is: mono"* && $out != *"New path"* && $out != *stand-in* ]]'

echo "$passed passed, $failed failed"
[ "$failed" = 0 ]
