#!/bin/sh
# Google ドキュメントの代役（stand-in）。プログラムの一部ではない。
# Google のテキスト書き出しの代わりに、フォルダの文書を 127.0.0.1 で返す (python3 の http.server)。
# 使い方: stubs/googledocs.sh DIR [PORT]
#   文書 ID ごとに DIR/document/d/ID/export へテキストを置くと
#   http://127.0.0.1:PORT/document/d/ID/export?format=txt で取れる。
#   設定 GoogleDocumentsExportUrl を http://127.0.0.1:PORT/document/d/{0}/export?format=txt に向けて使う。
exec python3 -m http.server --bind 127.0.0.1 "${2:-8089}" --directory "$1"
