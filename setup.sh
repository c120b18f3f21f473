#!/usr/bin/env bash
# Installs what the build and the runs need on Debian 12, restores the dotnet tools and fixes the content builder for this system.
set -euo pipefail
cd "$(dirname "$0")"
SUDO=; [ "$(id -u)" = 0 ] || SUDO=sudo
export DEBIAN_FRONTEND=noninteractive
$SUDO apt-get update -qq
$SUDO apt-get install -y -qq xvfb xauth libsdl2-2.0-0 libopenal1 libopenal-dev libgl1-mesa-dri libfreeimage-dev libassimp5 ffmpeg fonts-roboto-unhinted libxtst6 >/dev/null
dotnet tool restore
# The content builder looks for mgcb-ffprobe/mgcb-ffmpeg on PATH (sound effects): point them at Debian's.
for t in ffprobe ffmpeg; do [ -e /usr/local/bin/mgcb-$t ] || $SUDO ln -s "$(command -v $t)" /usr/local/bin/mgcb-$t; done
# The tool's bundled libassimp.so needs a newer glibc than Debian 12 has (models): use Debian's libassimp.so.5.
case "$(uname -m)" in x86_64) RID=linux-x64 ;; aarch64|arm64) RID=linux-arm64 ;; *) RID=linux-$(uname -m) ;; esac
ASSIMP=$(ls /usr/lib/*/libassimp.so.5 | head -n1)
for f in "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/dotnet-mgcb/3.8.3/tools/*/any/runtimes/$RID/native/libassimp.so; do
	if [ -e "$f" ] && ! cmp -s "$ASSIMP" "$f"; then cp "$ASSIMP" "$f"; fi
done
# With no sound card (a server, a container) OpenAL cannot open ALSA's default device: give it its null output instead.
if [ ! -e /proc/asound/cards ] || grep -q "no soundcards" /proc/asound/cards; then
	[ -e /etc/xdg/alsoft.conf ] || { $SUDO mkdir -p /etc/xdg && echo "drivers=null" | $SUDO tee /etc/xdg/alsoft.conf >/dev/null; }
fi
