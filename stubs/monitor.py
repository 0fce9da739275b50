#!/usr/bin/env python3
"""A plain stand-in for the monitoring web service that Checker2 reports to; not the real service.

python3 stubs/monitor.py [PORT] serves on 127.0.0.1 (port 8080 unless given) and prints each GET.
- checkonline.php?id=ID...: answers "1" once after an upload of ID's logs was asked for, else empty.
- upload?id=ID: asks for that upload (the operator's side of the service).
- any other path (checkfolders.php, the 1C URL): 200 with an empty body.
"""
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs, urlsplit

asked = set()


class Monitor(BaseHTTPRequestHandler):
    def do_GET(self):
        print(self.path, flush=True)
        url = urlsplit(self.path)
        id = parse_qs(url.query).get("id", [""])[0]
        body = b""
        if url.path.endswith("/upload"):
            asked.add(id)
        elif url.path.endswith("/checkonline.php") and id in asked:
            asked.discard(id)
            body = b"1"
        self.send_response(200)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, format, *args):
        pass


HTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 8080), Monitor).serve_forever()
