#!/bin/sh
# Restores and builds the whole solution, then runs every test under Mono inside Xvfb.
set -e
cd "$(dirname "$0")"
dotnet build DalneNex.slnx
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
# -noshadow: the code finds its settings and files beside its own assembly, so it runs where it was
# built rather than from a shadow copy.
# The tests keep Mono's registry in throw-away folders: the user hive lives under $HOME/.mono/registry,
# the machine hive under MONO_REGISTRY_PATH.
scratch=$(mktemp -d)
trap 'rm -rf "$scratch"' EXIT
mkdir -p "$scratch/home" "$scratch/machine"
HOME="$scratch/home" MONO_REGISTRY_PATH="$scratch/machine" MONO_IOMAP=all \
    xvfb-run -a mono "$runner" tests/bin/Debug/net48/DalneNex.Tests.dll -noshadow
