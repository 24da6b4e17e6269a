// Stand-in for the price service at PriceUrl, another server that can't be had here.
// GET {base}{ip}/{product} answers JSON {"ccode": ...}: the country code of the range in ip-ranges.csv
// that holds the address; an address in no range gets an empty ccode.
// Usage: PriceService <base URL, as PriceUrl in src/Web.config>
using System.Net;
using System.Text;
using System.Text.Json;

var ranges = File.ReadLines(Path.Combine(AppContext.BaseDirectory, "ip-ranges.csv"))
    .Where(line => line.Length > 0 && !line.StartsWith('#'))
    .Select(line => line.Split(','))
    .Select(fields => (Start: Number(fields[0])!.Value, Code: fields[1]))
    .OrderBy(range => range.Start)
    .ToList();

var listener = new HttpListener();
listener.Prefixes.Add(args[0]);
listener.Start();
while (true)
{
    var context = listener.GetContext();
    var segments = context.Request.Url!.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries);
    var address = segments.Length >= 2 ? Number(segments[^2]) : null;
    var ccode = address == null ? "" : ranges.LastOrDefault(range => range.Start <= address).Code ?? "";
    var body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new { ccode }));
    context.Response.ContentType = "application/json";
    context.Response.OutputStream.Write(body);
    context.Response.Close();
}

// An IPv4 address as a number, or null for anything else
static uint? Number(string address)
{
    var parts = address.Split('.');
    if (parts.Length != 4 || !parts.All(part => byte.TryParse(part, out _)))
    {
        return null;
    }
    return parts.Aggregate(0u, (number, part) => number * 256 + byte.Parse(part));
}
