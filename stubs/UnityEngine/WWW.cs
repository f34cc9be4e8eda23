// Stand-in for the engine's UnityEngine.WWW and WWWForm (engine stand-in): real HTTP with HttpClient on a background task.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWW : IDisposable
	{
		// a server on this machine (the game server's stand-in) answers https with a certificate of
		// its own making; any other host's certificate is checked as usual
		static readonly HttpClient s_Client = new HttpClient(new HttpClientHandler
		{
			AllowAutoRedirect = true,
			UseCookies = false,
			ServerCertificateCustomValidationCallback = (request, cert, chain, errors) =>
				errors == System.Net.Security.SslPolicyErrors.None || request.RequestUri.IsLoopback,
		});

		readonly string m_Url;
		readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
		volatile bool m_IsDone;
		volatile float m_Progress;
		volatile float m_UploadProgress;
		byte[] m_Bytes;
		string m_Error;
		string m_Text;
		Dictionary<string, string> m_ResponseHeaders = new Dictionary<string, string>();
		Texture2D m_Texture;
		AssetBundle m_AssetBundle;
		bool m_Disposed;

		public WWW(string url) : this(url, null, (Dictionary<string, string>)null)
		{
		}

		public WWW(string url, WWWForm form) : this(url, form.data, form.headers)
		{
		}

		public WWW(string url, byte[] postData) : this(url, postData, (Dictionary<string, string>)null)
		{
		}

		public WWW(string url, byte[] postData, Hashtable headers) : this(url, postData, ToDictionary(headers))
		{
		}

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			m_Url = url;
			Task.Run(() => Fetch(url, postData, headers));
		}

		static Dictionary<string, string> ToDictionary(Hashtable h)
		{
			if (h == null)
				return null;
			Dictionary<string, string> d = new Dictionary<string, string>();
			foreach (DictionaryEntry e in h)
				d[e.Key.ToString()] = e.Value == null ? string.Empty : e.Value.ToString();
			return d;
		}

		async Task Fetch(string url, byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				Uri uri;
				if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
				{
					// a plain path reads the file, as a file:// URL does
					if (!string.IsNullOrEmpty(url) && File.Exists(url))
						m_Bytes = await File.ReadAllBytesAsync(url, m_Cancel.Token);
					else
						m_Error = "Couldn't open file " + url;
					return;
				}
				if (uri.IsFile)
				{
					string path = uri.LocalPath;
					if (File.Exists(path))
						m_Bytes = await File.ReadAllBytesAsync(path, m_Cancel.Token);
					else
						m_Error = "Couldn't open file " + path;
					return;
				}
				using (HttpRequestMessage req = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, uri))
				{
					string contentType = null;
					if (headers != null)
					{
						foreach (KeyValuePair<string, string> h in headers)
						{
							if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
								contentType = h.Value;
							else
								req.Headers.TryAddWithoutValidation(h.Key, h.Value);
						}
					}
					if (postData != null)
					{
						ByteArrayContent content = new ByteArrayContent(postData);
						content.Headers.TryAddWithoutValidation("Content-Type", contentType ?? "application/x-www-form-urlencoded");
						req.Content = content;
					}
					m_UploadProgress = 0f;
					using (HttpResponseMessage resp = await s_Client.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, m_Cancel.Token))
					{
						m_UploadProgress = 1f;
						Dictionary<string, string> rh = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
						rh["STATUS"] = "HTTP/" + resp.Version + " " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
						foreach (KeyValuePair<string, IEnumerable<string>> h in resp.Headers)
							rh[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
						foreach (KeyValuePair<string, IEnumerable<string>> h in resp.Content.Headers)
							rh[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
						m_ResponseHeaders = rh;
						long? length = resp.Content.Headers.ContentLength;
						using (Stream s = await resp.Content.ReadAsStreamAsync(m_Cancel.Token))
						using (MemoryStream ms = new MemoryStream())
						{
							byte[] buf = new byte[16384];
							int n;
							while ((n = await s.ReadAsync(buf, 0, buf.Length, m_Cancel.Token)) > 0)
							{
								ms.Write(buf, 0, n);
								if (length.HasValue && length.Value > 0)
									m_Progress = Math.Min(0.99f, (float)ms.Length / length.Value);
							}
							m_Bytes = ms.ToArray();
						}
						if (!resp.IsSuccessStatusCode)
							m_Error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
					}
				}
			}
			catch (OperationCanceledException)
			{
				m_Error = "aborted";
			}
			catch (HttpRequestException e)
			{
				m_Error = e.InnerException != null ? e.InnerException.Message : e.Message;
				if (string.IsNullOrEmpty(m_Error))
					m_Error = "Couldn't connect to server";
			}
			catch (Exception e)
			{
				m_Error = e.Message;
			}
			finally
			{
				if (m_Bytes == null)
					m_Bytes = new byte[0];
				m_Progress = 1f;
				m_IsDone = true;
			}
		}

		public string url
		{
			get { return m_Url; }
		}

		public bool isDone
		{
			get { return m_IsDone; }
		}

		public float progress
		{
			get { return m_IsDone ? 1f : m_Progress; }
		}

		public float uploadProgress
		{
			get { return m_IsDone ? 1f : m_UploadProgress; }
		}

		public string error
		{
			get { return m_IsDone ? m_Error : null; }
		}

		public byte[] bytes
		{
			get
			{
				if (!m_IsDone)
					throw new UnityException("WWW is not ready downloading yet");
				return m_Bytes;
			}
		}

		public int bytesDownloaded
		{
			get { return m_Bytes == null ? 0 : m_Bytes.Length; }
		}

		public string text
		{
			get
			{
				if (!m_IsDone)
					throw new UnityException("WWW is not ready downloading yet");
				if (m_Text == null)
					m_Text = DecodeText(m_Bytes);
				return m_Text;
			}
		}

		static string DecodeText(byte[] b)
		{
			if (b == null || b.Length == 0)
				return string.Empty;
			// a UTF-8 byte order mark is dropped
			if (b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF)
				return Encoding.UTF8.GetString(b, 3, b.Length - 3);
			return Encoding.UTF8.GetString(b);
		}

		public Dictionary<string, string> responseHeaders
		{
			get { return m_IsDone ? m_ResponseHeaders : new Dictionary<string, string>(); }
		}

		// nothing is decoded headless: a blank texture of the file's name
		public Texture2D texture
		{
			get
			{
				if (!m_IsDone)
					throw new UnityException("WWW is not ready downloading yet");
				if (m_Texture == null)
				{
					m_Texture = new Texture2D(2, 2);
					m_Texture.name = Path.GetFileNameWithoutExtension(m_Url ?? string.Empty);
				}
				return m_Texture;
			}
		}

		/// <summary>
		/// Unity gives a texture that scripts can't read pixels from, but this stub returns the
		/// very same object as texture.
		/// </summary>
		public Texture2D textureNonReadable
		{
			get { return texture; }
		}

		public AssetBundle assetBundle
		{
			get
			{
				if (!m_IsDone)
					throw new UnityException("WWW is not ready downloading yet");
				if (m_AssetBundle == null && m_Error == null)
					m_AssetBundle = AssetBundle.FromBytes(m_Bytes, m_Url);
				return m_AssetBundle;
			}
		}

		public void Dispose()
		{
			if (m_Disposed)
				return;
			m_Disposed = true;
			if (!m_IsDone)
				m_Cancel.Cancel();
		}

		/// <summary>
		/// The version is ignored and nothing is cached, so every call starts a new download. Unity
		/// instead keeps asset bundles in its cache by URL and version and loads them from there
		/// when the version matches.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			return new WWW(url);
		}

		public static string EscapeURL(string s)
		{
			return EscapeURL(s, Encoding.UTF8);
		}

		// as the engine: form-style escaping, spaces as '+', hex in lower case
		public static string EscapeURL(string s, Encoding e)
		{
			if (s == null)
				return null;
			if (s.Length == 0)
				return string.Empty;
			StringBuilder sb = new StringBuilder();
			foreach (byte b in e.GetBytes(s))
			{
				char c = (char)b;
				if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.' || c == '*')
					sb.Append(c);
				else if (c == ' ')
					sb.Append('+');
				else
					sb.Append('%').Append(b.ToString("x2"));
			}
			return sb.ToString();
		}

		public static string UnEscapeURL(string s)
		{
			return UnEscapeURL(s, Encoding.UTF8);
		}

		public static string UnEscapeURL(string s, Encoding e)
		{
			if (s == null)
				return null;
			if (s.IndexOf('%') < 0 && s.IndexOf('+') < 0)
				return s;
			List<byte> bytes = new List<byte>();
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '+')
					bytes.Add((byte)' ');
				else if (c == '%' && i + 2 < s.Length && Uri.IsHexDigit(s[i + 1]) && Uri.IsHexDigit(s[i + 2]))
				{
					bytes.Add(Convert.ToByte(s.Substring(i + 1, 2), 16));
					i += 2;
				}
				else
					bytes.AddRange(e.GetBytes(c.ToString()));
			}
			return e.GetString(bytes.ToArray());
		}
	}

	public sealed class WWWForm
	{
		readonly List<string> m_FieldNames = new List<string>();
		readonly List<byte[]> m_FieldValues = new List<byte[]>();
		readonly List<string> m_FileNames = new List<string>();
		readonly List<string> m_MimeTypes = new List<string>();
		readonly string m_Boundary = "----UnityStandinBoundary" + Guid.NewGuid().ToString("N").Substring(0, 16);
		bool m_Multipart;

		public void AddField(string fieldName, string value)
		{
			AddField(fieldName, value, Encoding.UTF8);
		}

		public void AddField(string fieldName, string value, Encoding e)
		{
			m_FieldNames.Add(fieldName);
			m_FieldValues.Add(e.GetBytes(value ?? string.Empty));
			m_FileNames.Add(null);
			m_MimeTypes.Add(null);
		}

		public void AddField(string fieldName, int i)
		{
			AddField(fieldName, i.ToString());
		}

		public void AddBinaryData(string fieldName, byte[] contents)
		{
			AddBinaryData(fieldName, contents, null, null);
		}

		public void AddBinaryData(string fieldName, byte[] contents, string fileName)
		{
			AddBinaryData(fieldName, contents, fileName, null);
		}

		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
		{
			m_Multipart = true;
			m_FieldNames.Add(fieldName);
			m_FieldValues.Add(contents ?? new byte[0]);
			m_FileNames.Add(fileName ?? fieldName + ".dat");
			m_MimeTypes.Add(mimeType ?? "application/octet-stream");
		}

		public Dictionary<string, string> headers
		{
			get
			{
				Dictionary<string, string> h = new Dictionary<string, string>();
				h["Content-Type"] = m_Multipart ? "multipart/form-data; boundary=\"" + m_Boundary + "\"" : "application/x-www-form-urlencoded";
				return h;
			}
		}

		public byte[] data
		{
			get
			{
				MemoryStream ms = new MemoryStream();
				if (!m_Multipart)
				{
					for (int i = 0; i < m_FieldNames.Count; i++)
					{
						if (i > 0)
							ms.WriteByte((byte)'&');
						Write(ms, WWW.EscapeURL(m_FieldNames[i]));
						ms.WriteByte((byte)'=');
						Write(ms, EscapeBytes(m_FieldValues[i]));
					}
					return ms.ToArray();
				}
				for (int i = 0; i < m_FieldNames.Count; i++)
				{
					Write(ms, "--" + m_Boundary + "\r\n");
					if (m_FileNames[i] == null)
					{
						Write(ms, "Content-Type: text/plain; charset=\"utf-8\"\r\n");
						Write(ms, "Content-disposition: form-data; name=\"" + m_FieldNames[i] + "\"\r\n\r\n");
					}
					else
					{
						Write(ms, "Content-Type: " + m_MimeTypes[i] + "\r\n");
						Write(ms, "Content-disposition: form-data; name=\"" + m_FieldNames[i] + "\"; filename=\"" + m_FileNames[i] + "\"\r\n\r\n");
					}
					ms.Write(m_FieldValues[i], 0, m_FieldValues[i].Length);
					Write(ms, "\r\n");
				}
				Write(ms, "--" + m_Boundary + "--\r\n");
				return ms.ToArray();
			}
		}

		static string EscapeBytes(byte[] b)
		{
			StringBuilder sb = new StringBuilder();
			foreach (byte x in b)
			{
				char c = (char)x;
				if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.' || c == '*')
					sb.Append(c);
				else if (c == ' ')
					sb.Append('+');
				else
					sb.Append('%').Append(x.ToString("x2"));
			}
			return sb.ToString();
		}

		static void Write(MemoryStream ms, string s)
		{
			byte[] b = Encoding.UTF8.GetBytes(s);
			ms.Write(b, 0, b.Length);
		}
	}
}
