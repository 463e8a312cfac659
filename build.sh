#!/usr/bin/env bash
# Builds everything into build/ (see README): the solution with dotnet, the kernel32 stand-in with gcc
# beside each plug-in (Mono looks for it next to the calling assembly), the WPF metadata (stubs/wpf).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build DALTEDOR.slnx -nologo -v q
for d in build/MIPPlugins/DALTEDOR build/MIPPlugins/MibeTo; do
  mkdir -p "$d"
  [ "$d/libkernel32.so" -nt stubs/kernel32/kernel32.c ] || gcc -shared -fPIC -O2 -o "$d/libkernel32.so" stubs/kernel32/kernel32.c
done
ref="${NUGET_PACKAGES:-$HOME/.nuget/packages}/microsoft.netframework.referenceassemblies.net48/1.0.3/build/.NETFramework/v4.8"
[ -f build/WindowsFormsIntegration.dll ] || dotnet run --project stubs/wpf -- "$ref" build
