#!/usr/bin/env python3
"""Stand-in for the licence activation server, which can't be had here.

It answers POST /api/v1/activate on 127.0.0.1 and always refuses: no product key is ever
accepted and no licence is ever issued. Point the program at it with
BELDERIA_ACTIVATION_URL=http://127.0.0.1:<port>/api/v1/ (default port 8765).
"""
import json
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer


class RefusingHandler(BaseHTTPRequestHandler):
    def do_POST(self):
        length = int(self.headers.get("Content-Length") or 0)
        self.rfile.read(length)
        status, error = (403, "This product key is not valid.") if self.path.rstrip("/") == "/api/v1/activate" else (404, "Not found.")
        body = json.dumps({"error": error}).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8765
    HTTPServer(("127.0.0.1", port), RefusingHandler).serve_forever()
