#!/usr/bin/env python3
"""Stand-in for the Lemon Squeezy licence API that OledSafe's License.Activate calls: a small local
HTTP server for POST .../activate that refuses every key, as the real service refuses a key it does
not know, and an empty key with a required-field error. It never accepts a key.

    python3 server.py [port]      (listens on 127.0.0.1, port 8787 by default)
"""
import json
import sys
import urllib.parse
from http.server import BaseHTTPRequestHandler, HTTPServer


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        length = int(self.headers.get("Content-Length") or 0)
        form = urllib.parse.parse_qs(self.rfile.read(length).decode("utf-8"))
        if not self.path.endswith("/activate"):
            status, error = 404, "Not found."
        elif not form.get("license_key"):
            status, error = 422, "The license key field is required."
        else:
            status, error = 404, "license_key not found."
        body = json.dumps({"activated": False, "error": error, "license_key": None,
                           "instance": None, "meta": None}).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


HTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 8787), Handler).serve_forever()
