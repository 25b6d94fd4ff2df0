#!/bin/sh
# Restores and builds the whole solution, then runs every test under Mono inside Xvfb.
set -e
cd "$(dirname "$0")"
# The Restart Manager stand-in is native: built first, so that the build copies it beside ElbeTix.exe.
mkdir -p stubs/Rstrtmgr/bin stubs/MagiNews/bin
gcc -shared -fPIC -o stubs/Rstrtmgr/bin/libRstrtmgr.so stubs/Rstrtmgr/Rstrtmgr.c
# So is the MagiNews stand-in, which the Welvidor add-in starts from the folder that the registry names.
gcc -o stubs/MagiNews/bin/MagiNews.exe stubs/MagiNews/MagiNews.c
dotnet build DalneNex.slnx
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
# The tests keep Mono's registry in throw-away folders: the user hive lives under $HOME/.mono/registry,
# the machine hive under MONO_REGISTRY_PATH. No shadow copies (-noshadow): the code finds its settings,
# files and native stand-in beside its own assembly.
scratch=$(mktemp -d)
trap 'rm -rf "$scratch"' EXIT
mkdir -p "$scratch/home" "$scratch/machine"
HOME="$scratch/home" MONO_REGISTRY_PATH="$scratch/machine" MONO_IOMAP=all \
    xvfb-run -a mono "$runner" tests/bin/Debug/net48/DalneNex.Tests.dll -noshadow
