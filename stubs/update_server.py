# Stand-in for the update server www.updates.example: serves the files of a folder to the updater, which reaches it as its HTTP proxy.
# Usage: python3 stubs/update_server.py PORT FOLDER
import os
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import unquote, urlsplit


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        # a proxy request names the whole address: http://www.updates.example/X -> FOLDER/X
        path = os.path.join(folder, unquote(urlsplit(self.path).path).lstrip("/"))
        if not os.path.isfile(path):
            self.send_error(404)
            return
        with open(path, "rb") as f:
            body = f.read()
        self.send_response(200)
        self.send_header("Content-Type", "application/octet-stream")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


port, folder = int(sys.argv[1]), sys.argv[2]
HTTPServer(("127.0.0.1", port), Handler).serve_forever()
