// Stand-in for the HTTP client library's Request (global namespace) that NetworkManager uses, over HttpClient, for running the app's scripts on this machine.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

public class Request
{
	private static readonly HttpClient client = new HttpClient();

	public byte[] bytes;
	public Response response;

	private string method;
	private string uri;
	private List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();

	public Request(string method, string uri)
	{
		this.method = method;
		this.uri = uri;
	}

	public void AddHeader(string name, string value)
	{
		headers.Add(new KeyValuePair<string, string>(name, value));
	}

	// Blocking; response stays null when the server cannot be reached.
	public void Send()
	{
		HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method.ToUpperInvariant()), uri);
		if (bytes != null) message.Content = new ByteArrayContent(bytes);
		foreach (KeyValuePair<string, string> header in headers)
			if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && message.Content != null)
				message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
		response = null;
		try
		{
			using (HttpResponseMessage reply = client.Send(message))
				response = new Response(reply);
		}
		catch (HttpRequestException) { }
		catch (TaskCanceledException) { }
	}
}
