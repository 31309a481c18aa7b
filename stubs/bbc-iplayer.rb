# Stand-in for the BBC iPlayer site, which is gone: a small web proxy on 127.0.0.1 that answers
# requests for www.bbc.co.uk from catalogue.tsv beside it. It serves a programme's playlist, a blank
# placeholder image and the programme file (bytes made from the pid, with Range: bytes=N-).
# Usage: ruby stubs/bbc-iplayer.rb PORT [--auth USER:PASSWORD]
# With --auth, requests without those proxy credentials get 407.
require 'socket'
require 'uri'
require 'cgi'
require 'zlib'

port = Integer(ARGV.fetch(0))
auth = ARGV[ARGV.index('--auth') + 1] if ARGV.include?('--auth')

Programme = Struct.new(:pid, :title, :summary, :duration, :size, :available)
CATALOGUE = File.readlines(File.join(__dir__, 'catalogue.tsv'), chomp: true)
  .reject { |line| line.start_with?('#') || line.empty? }
  .map { |line| f = line.split("\t"); Programme.new(f[0], f[1], f[2], f[3].to_i, f[4].to_i, f[5] == 'yes') }
  .to_h { |p| [p.pid, p] }
SITE = 'http://www.bbc.co.uk'
CHUNK = 16384

def playlist(p)
  item = p.available ? %(<item kind="programme" duration="#{p.duration}"/>) : '<noItems reason="noMedia"/>'
  <<~XML
    <?xml version="1.0" encoding="UTF-8"?>
    <playlist xmlns="http://bbc.co.uk/2008/emp/playlist">
      <title>#{CGI.escapeHTML(p.title)}</title>
      <summary>#{CGI.escapeHTML(p.summary)}</summary>
      <link rel="alternate" href="#{SITE}/iplayer/episode/#{p.pid}/"/>
      <link rel="holding" href="#{SITE}/iplayer/images/#{p.pid}.png"/>
      #{item}
    </playlist>
  XML
end

def png_chunk(type, data)
  [data.bytesize].pack('N') + type + data + [Zlib.crc32(type + data)].pack('N')
end

# A 160x90 light grey PNG.
PLACEHOLDER = "\x89PNG\r\n\x1a\n".b + png_chunk('IHDR', [160, 90, 8, 2, 0, 0, 0].pack('NNCCCCC')) +
  png_chunk('IDAT', Zlib::Deflate.deflate(("\0" + "\xd0".b * 480) * 90)) + png_chunk('IEND', '')

def programme_bytes(p, from)
  ((p.pid * (p.size / p.pid.size + 1))[0, p.size])[from..] || ''
end

def reply(client, status, headers = {}, body = '')
  client.write("HTTP/1.1 #{status}\r\nConnection: close\r\nContent-Length: #{body.bytesize}\r\n")
  headers.each { |k, v| client.write("#{k}: #{v}\r\n") }
  client.write("\r\n")
  client.write(body)
end

def serve_file(client, p, range)
  from = range ? range[/bytes=(\d+)-/, 1].to_i : 0
  return reply(client, '416 Range Not Satisfiable', 'Content-Range' => "bytes */#{p.size}") if from >= p.size
  body = programme_bytes(p, from)
  client.write("HTTP/1.1 #{range ? '206 Partial Content' : '200 OK'}\r\nConnection: close\r\n" \
               "Content-Type: video/quicktime\r\nContent-Length: #{body.bytesize}\r\n")
  client.write("Content-Range: bytes #{from}-#{p.size - 1}/#{p.size}\r\n") if range
  client.write("\r\n")
  (0...body.bytesize).step(CHUNK) { |i| client.write(body.byteslice(i, CHUNK)); client.flush; sleep 0.1 }
end

def handle(client, auth)
  request = client.gets or return
  headers = {}
  while (line = client.gets) && line != "\r\n"
    name, value = line.split(':', 2)
    headers[name.downcase] = value.strip
  end
  if auth && headers['proxy-authorization'] != "Basic #{[auth].pack('m0')}"
    return reply(client, '407 Proxy Authentication Required', 'Proxy-Authenticate' => 'Basic realm="bbc-iplayer"')
  end
  path = URI(request.split[1]).path
  p = CATALOGUE[path[%r{\A/iplayer/(?:playlist|images|file)/(\w+)}, 1]]
  case path
  when %r{\A/iplayer/playlist/\w+\z} then p ? reply(client, '200 OK', { 'Content-Type' => 'text/xml' }, playlist(p)) : reply(client, '404 Not Found')
  when %r{\A/iplayer/images/\w+\.png\z} then p ? reply(client, '200 OK', { 'Content-Type' => 'image/png' }, PLACEHOLDER) : reply(client, '404 Not Found')
  when %r{\A/iplayer/file/\w+\.mov\z} then p&.available ? serve_file(client, p, headers['range']) : reply(client, '404 Not Found')
  else reply(client, '404 Not Found')
  end
rescue URI::InvalidURIError
  reply(client, '400 Bad Request')
end

server = TCPServer.new('127.0.0.1', port)
$stdout.puts "BBC iPlayer stand-in listening on 127.0.0.1:#{port}"
$stdout.flush
loop do
  Thread.new(server.accept) do |client|
    handle(client, auth)
  rescue SystemCallError, IOError
    nil
  ensure
    client.close
  end
end
