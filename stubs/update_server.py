#!/usr/bin/env python3
"""Stand-in for the product's update server, which cannot be had here.

Util.isUpToDate asks http://www.developer-site.example/updates/?product=win7bg&version=M.m.b and reads
one word: BLOCK when the version is below the lowest allowed one, OUTDATED when it is below the
latest one, OK otherwise. Run it as an HTTP proxy for that URL (WebRequest.DefaultWebProxy in a
test, http_proxy under Mono):

    python3 stubs/update_server.py LATEST LOWEST [PORT]

It listens on 127.0.0.1 (PORT 0 or none: a free port) and prints the port it took.
"""
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs, urlsplit


def version(text):
    return tuple(int(part) for part in text.split('.'))


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        # As a proxy, the request line holds the whole URL; parsed the same way as a path.
        query = parse_qs(urlsplit(self.path).query)
        try:
            asked = version(query['version'][0])
        except (KeyError, ValueError):
            self.send_error(400, 'version missing')
            return
        if asked < self.server.lowest:
            answer = 'BLOCK'
        elif asked < self.server.latest:
            answer = 'OUTDATED'
        else:
            answer = 'OK'
        body = answer.encode()
        self.send_response(200)
        self.send_header('Content-Type', 'text/plain')
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, format, *args):
        pass


def main():
    latest, lowest = version(sys.argv[1]), version(sys.argv[2])
    port = int(sys.argv[3]) if len(sys.argv) > 3 else 0
    server = HTTPServer(('127.0.0.1', port), Handler)
    server.latest, server.lowest = latest, lowest
    print(server.server_address[1], flush=True)
    server.serve_forever()


if __name__ == '__main__':
    main()
