#!/usr/bin/env python3
# Stands in for the vendor's licence server, which Timing reaches through Validate.Transact (the
# `licenceServer` setting). It ALWAYS refuses: every request gets {"Result":"Error","Reason":...},
# so no licence is ever granted. Usage: python3 licence_server.py PORT  (listens on 127.0.0.1)
import json
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer

REPLY = json.dumps({"Result": "Error", "Reason": "This test licence server refuses every request."}).encode()


class Refuse(BaseHTTPRequestHandler):
    def answer(self):
        self.rfile.read(int(self.headers.get("Content-Length") or 0))
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(REPLY)))
        self.end_headers()
        self.wfile.write(REPLY)

    do_GET = do_POST = do_PUT = answer


HTTPServer(("127.0.0.1", int(sys.argv[1])), Refuse).serve_forever()
