#!/usr/bin/env python3
# Stands in for the live-results web site that LiveTiming posts to (its `site` setting, e.g.
# http://127.0.0.1:8732/). It keeps, per course, the runs by runID: reset.php replaces a course's
# runs, update.php adds, replaces or removes one; pax.php keeps the latest index standings.
# GET / shows what it holds as JSON. Usage: python3 live_site.py PORT  (listens on 127.0.0.1)
import json
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer

courses = {}
pax = []


class Site(BaseHTTPRequestHandler):
    def do_POST(self):
        global pax
        body = json.loads(self.rfile.read(int(self.headers.get("Content-Length") or 0)))
        page = self.path.rsplit("/", 1)[-1]
        if page == "pax.php":
            pax = body
        elif page in ("reset.php", "update.php"):
            runs = courses.setdefault(body["course"], {})
            if page == "reset.php":
                runs.clear()
            for run in body["runs"]:
                if run["remove"]:
                    runs.pop(run["runID"], None)
                else:
                    runs[run["runID"]] = run
        else:
            self.send_error(404)
            return
        self.answer(b"OK")

    def do_GET(self):
        shown = {"courses": {c: list(r.values()) for c, r in courses.items()}, "pax": pax}
        self.answer(json.dumps(shown, indent=1).encode())

    def answer(self, data):
        self.send_response(200)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


HTTPServer(("127.0.0.1", int(sys.argv[1])), Site).serve_forever()
