#!/usr/bin/env python3
"""Stand-in for the licence server, which can't be had here: it always refuses.

It is reached as an HTTP proxy on 127.0.0.1 (Mono's WebRequest honours http_proxy).
/registration and /check_mac_via_application answer result 1 (InvalidSerialNumberError),
/trial_mac answers 0 trial days; it prints each request's path and form body.

Usage: licence-server.py [--port N] [COMMAND ...]
With a command, runs it with http_proxy pointing here, then exits with its status.
"""
import argparse, http.server, json, os, subprocess, sys, threading
from urllib.parse import urlsplit

RESULTS = {"/registration": 1, "/check_mac_via_application": 1, "/trial_mac": 0}


class Handler(http.server.BaseHTTPRequestHandler):
    def do_POST(self):
        path = urlsplit(self.path).path
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0)).decode("utf-8", "replace")
        print(f"licence-server: POST {path} {body}", flush=True)
        if path not in RESULTS:
            self.send_error(404)
            return
        reply = json.dumps({"status": "success", "result": RESULTS[path]}, separators=(",", ":")).encode()
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(reply)))
        self.end_headers()
        self.wfile.write(reply)

    def log_message(self, *args):
        pass


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument("--port", type=int, default=0)
    parser.add_argument("command", nargs=argparse.REMAINDER)
    args = parser.parse_args()
    server = http.server.ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    proxy = f"http://127.0.0.1:{server.server_address[1]}"
    if not args.command:
        print(f"licence-server: listening; set http_proxy={proxy}", flush=True)
        server.serve_forever()
    threading.Thread(target=server.serve_forever, daemon=True).start()
    status = subprocess.call(args.command, env=dict(os.environ, http_proxy=proxy))
    server.shutdown()
    sys.exit(status)


if __name__ == "__main__":
    main()
