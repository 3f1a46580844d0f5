#!/bin/sh
# Windows の代役 (stubs/) を作る。プログラムの一部ではない。
set -e
cd "$(dirname "$0")"
gcc -shared -fPIC -O2 -Wall -o libuser32.so user32.c -lX11
gcc -shared -fPIC -O2 -Wall -o libkernel32.so kernel32.c
gcc -O2 -Wall -o wmsend wmsend.c -lX11
