#!/bin/sh
# ClipClop を X (Xvfb など) の上で Mono で起動する。Windows の代役 (stubs/) を外から使わせる。
set -e
stubs="$(cd "$(dirname "$0")" && pwd)"
exe="$stubs/../ClipClop/bin/Debug/net48/ClipClop.exe"
[ -f "$stubs/libuser32.so" ] && [ -f "$stubs/libkernel32.so" ] && [ -f "$stubs/wmsend" ] || "$stubs/build.sh"
[ -f "$exe" ] || dotnet build "$stubs/../ClipClop/ClipClop.csproj"
# Xvfb のように窓マネージャとトレイの無い X では openbox と trayer を起こす
# (openbox は他の窓マネージャが動いていればそのまま終わる)
if command -v openbox >/dev/null && ! pgrep -x openbox >/dev/null; then
	openbox >/dev/null 2>&1 &
	sleep 1
fi
if command -v trayer >/dev/null && ! pgrep -x trayer >/dev/null; then
	trayer --edge top --align right --widthtype request --height 24 &
	sleep 1
fi
cd "$(dirname "$exe")"
# Windows の名前付きミューテックスの代わり: Mono のミューテックスはプロセスをまたがないので、
# 2つめの起動はこのロックで直ちに終わる。
LD_LIBRARY_PATH="$stubs${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}" LD_PRELOAD="$stubs/libkernel32.so" \
	exec flock -n "${TMPDIR:-/tmp}/ClipClop-$(id -u).lock" mono ClipClop.exe "$@"
