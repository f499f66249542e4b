#!/usr/bin/env python3
"""Stand-in for the weather service that clsWeather asks, which cannot be had here.

Answers GET /?weather=<place> from the small table of places below (current conditions, then
one forecast day a row, the first being today), with <problem_cause/> for a place it does not
know, and serves a blank placeholder PNG for every icon path under /images/.
Start: python3 stubs/weather_service.py [port]   (default 8008, as GarlaFen.exe.config expects)
"""
import datetime
import struct
import sys
import zlib
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs, urlparse
from xml.sax.saxutils import quoteattr

# place: (city, condition, °F, humidity %, wind, icon, [(high °F, low °F, condition, icon), ...])
PLACES = {
    'boston, ma': ('Boston, MA', 'Clear', 41, 45, 'N at 7 mph', 'sunny',
                   [(45, 30, 'Clear', 'sunny'), (48, 35, 'Partly Cloudy', 'partly_cloudy'), (40, 33, 'Rain', 'rain'), (38, 27, 'Snow', 'snow')]),
    'chicago, il': ('Chicago, IL', 'Cloudy', 35, 70, 'W at 15 mph', 'cloudy',
                    [(37, 25, 'Cloudy', 'cloudy'), (33, 20, 'Snow', 'snow'), (30, 18, 'Clear', 'sunny'), (36, 24, 'Partly Cloudy', 'partly_cloudy')]),
    'miami, fl': ('Miami, FL', 'Partly Cloudy', 79, 65, 'E at 10 mph', 'partly_cloudy',
                  [(82, 70, 'Partly Cloudy', 'partly_cloudy'), (84, 72, 'Thunderstorm', 'thunderstorm'), (81, 71, 'Clear', 'sunny'), (80, 69, 'Rain', 'rain')]),
}


def celsius(fahrenheit):
    return round((fahrenheit - 32) * 5 / 9)


def data(tag, value):
    return '<%s data=%s/>' % (tag, quoteattr(str(value)))


def reply(place):
    known = PLACES.get(place.strip().lower())
    if known is None:
        return '<xml_api_reply version="1"><weather><problem_cause data=""/></weather></xml_api_reply>'
    city, condition, temp_f, humidity, wind, icon, days = known
    xml = ['<xml_api_reply version="1"><weather><forecast_information>', data('city', city), '</forecast_information>',
           '<current_conditions>', data('condition', condition), data('temp_f', temp_f), data('temp_c', celsius(temp_f)),
           data('humidity', 'Humidity: %d%%' % humidity), data('icon', '/images/weather/%s.png' % icon),
           data('wind_condition', 'Wind: ' + wind), '</current_conditions>']
    for offset, (high, low, day_condition, day_icon) in enumerate(days):
        day = ('Mon', 'Tue', 'Wed', 'Thu', 'Fri', 'Sat', 'Sun')[(datetime.date.today() + datetime.timedelta(days=offset)).weekday()]
        xml += ['<forecast_conditions>', data('day_of_week', day), data('low', low), data('high', high),
                data('icon', '/images/weather/%s.png' % day_icon), data('condition', day_condition), '</forecast_conditions>']
    return ''.join(xml + ['</weather></xml_api_reply>'])


def blank_png(size=16):
    def chunk(kind, body):
        return struct.pack('>I', len(body)) + kind + body + struct.pack('>I', zlib.crc32(kind + body))
    rows = b''.join(b'\0' + b'\xff\xff\xff' * size for _ in range(size))
    return (b'\x89PNG\r\n\x1a\n' + chunk(b'IHDR', struct.pack('>IIBBBBB', size, size, 8, 2, 0, 0, 0))
            + chunk(b'IDAT', zlib.compress(rows)) + chunk(b'IEND', b''))


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlparse(self.path)
        places = parse_qs(url.query).get('weather')
        if url.path.startswith('/images/'):
            self.answer('image/png', blank_png())
        elif places:
            self.answer('text/xml; charset=utf-8', reply(places[0]).encode('utf-8'))
        else:
            self.send_error(404)

    def answer(self, kind, body):
        self.send_response(200)
        self.send_header('Content-Type', kind)
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == '__main__':
    HTTPServer(('localhost', int(sys.argv[1]) if len(sys.argv) > 1 else 8008), Handler).serve_forever()
