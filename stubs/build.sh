# Builds the stand-in under the names Mono loads for ole32, kernel32, user32 and dsuiext.
cd "$(dirname "$0")" && for name in ole32 kernel32 user32 dsuiext; do gcc -shared -fPIC -o lib$name.so windows.c || exit 1; done
