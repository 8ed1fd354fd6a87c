#!/usr/bin/env python3
"""Stand-in for the maker's back office that Setup.Backoffice POSTs to. It serves 127.0.0.1 only.

    python3 stubs/backoffice/server.py [--port 18018] [--trial trial.txt]

The request body is "product|custom1|culture|key|version|machine id...". The reply is the lines
of reply.txt (one field a line, the line number being the field's position) joined with "|||",
with {product}, {culture}, {version} and {port} taken from the request and the port. Given
--trial FILE, every request is answered with that file's fields instead: the short reply that
Backoffice.TrialSaveConfigParams reads.
"""
import argparse
import http.server
import os

HERE = os.path.dirname(os.path.abspath(__file__))


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument('--port', type=int, default=18018)
    parser.add_argument('--trial')
    args = parser.parse_args()
    with open(args.trial or os.path.join(HERE, 'reply.txt'), encoding='utf-8') as f:
        fields = f.read().splitlines()

    class Handler(http.server.BaseHTTPRequestHandler):
        def do_POST(self):
            body = self.rfile.read(int(self.headers.get('Content-Length') or 0)).decode('utf-8')
            parts = body.split('|') + [''] * 5
            values = {'product': parts[0], 'culture': parts[2], 'version': parts[4], 'port': args.port}
            reply = '|||'.join(field.format(**values) for field in fields).encode('utf-8')
            self.send_response(200)
            self.send_header('Content-Type', 'text/plain; charset=utf-8')
            self.send_header('Content-Length', str(len(reply)))
            self.end_headers()
            self.wfile.write(reply)

    http.server.ThreadingHTTPServer(('127.0.0.1', args.port), Handler).serve_forever()


if __name__ == '__main__':
    main()
