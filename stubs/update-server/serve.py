#!/usr/bin/env python3
# Stand-in for the update server: plain HTTP on 127.0.0.1 that serves www/, that is update/updater.xml and
# the update zip beside it, which is built at start from the plain files in package/.
import functools, http.server, os, sys, zipfile

here = os.path.dirname(os.path.abspath(__file__))
port = int(sys.argv[1]) if len(sys.argv) > 1 else 8090
with zipfile.ZipFile(os.path.join(here, 'www', 'update', 'update.zip'), 'w') as z:
    for name in sorted(os.listdir(os.path.join(here, 'package'))):
        z.write(os.path.join(here, 'package', name), name)
handler = functools.partial(http.server.SimpleHTTPRequestHandler, directory=os.path.join(here, 'www'))
print('serving the update on http://127.0.0.1:%d/' % port, flush=True)
http.server.ThreadingHTTPServer(('127.0.0.1', port), handler).serve_forever()
