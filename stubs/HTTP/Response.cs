// Stand-in for the HTTP client library's Response (global namespace) that NetworkManager and its callers read, for running the app's scripts on this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;

public class Response
{
	public int status;
	public byte[] bytes;

	private Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

	public Response(HttpResponseMessage reply)
	{
		status = (int)reply.StatusCode;
		foreach (KeyValuePair<string, IEnumerable<string>> h in reply.Headers) headers[h.Key] = string.Join(", ", h.Value);
		foreach (KeyValuePair<string, IEnumerable<string>> h in reply.Content.Headers) headers[h.Key] = string.Join(", ", h.Value);
		MemoryStream body = new MemoryStream();
		reply.Content.ReadAsStream().CopyTo(body);
		bytes = body.ToArray();
	}

	public string Text { get { return Encoding.UTF8.GetString(bytes); } }

	public string GetHeader(string name)
	{
		string value;
		return headers.TryGetValue(name, out value) ? value : null;
	}

	// Releases the body.
	public void Finalize()
	{
		bytes = null;
	}
}
