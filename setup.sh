#!/usr/bin/env bash
# Installs what the build and the runs need on Debian 12, restores the dotnet tools and fixes the content builder for this system.
set -euo pipefail
cd "$(dirname "$0")"
SUDO=; [ "$(id -u)" = 0 ] || SUDO=sudo
export DEBIAN_FRONTEND=noninteractive
$SUDO apt-get update -qq
$SUDO apt-get install -y -qq xvfb xauth libsdl2-2.0-0 libopenal1 libgl1-mesa-dri libfreeimage-dev libassimp5 ffmpeg fonts-roboto-unhinted >/dev/null
dotnet tool restore
