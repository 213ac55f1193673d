/*
 * Wraps a Certes ACME HTTP client so that each Get, Post and nonce request is logged before the
 * call and again after it returns, and the inner result is passed back as is. Each request fetches
 * one log prefix and uses it for both lines so the two can be paired. DescribeResponse renders a
 * response as its location, any nonzero retry-after, the error tree from AppendError, and the body
 * from ToLogString, which falls back from JSON to the type name and then to a fixed marker.
 */
using System;
using System.Text;
using System.Threading.Tasks;

using syrinex.logger;
using Certes.Acme;
using Newtonsoft.Json;

internal class LoggingAcmeHttpClient : IAcmeHttpClient
{
  private AcmeHttpClient _client;

  public LoggingAcmeHttpClient(Uri uri, System.Net.Http.HttpClient httpClient = null)
  {
    _client = new AcmeHttpClient(uri, null);
  }

  /// <summary>
  /// Recurses into subproblems while lvl is above zero and writes "..." at zero, so a call with 3
  /// prints the top error plus three nested levels.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(
    System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  private void AppendError(AcmeError err, StringBuilder sb, int lvl)
  {
    if (err == null) return;

    sb.Append("err: {");
    sb.Append("status:").Append((int)err.Status).Append(",");
    sb.Append("type:").Append(err.Type).Append(",");
    sb.Append("detail:").Append(err.Detail).Append(",");

    if (err.Subproblems != null && err.Subproblems.Count > 0)
    {
      var count = err.Subproblems.Count;
      // The subproblem count is written both before and after the bracketed list.
      sb.Append(count).Append(": [");

      if (lvl > 0)
      {
        for (var ix = 0; ix < count; ++ix)
        {
          var subErr = err.Subproblems[ix];
          AppendError(subErr, sb, lvl - 1);
        }
      }
      else
      {
        sb.Append("...");
      }
      sb.Append(count).Append("],");
    }

    // Drops the trailing comma, left either after detail or after the closing "],", before the
    // brace closes.
    sb.Length -= 1;

    sb.Append("}");
  }

  [System.Runtime.CompilerServices.MethodImpl(
    System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  private string ToLogString(object x)
  {
    if (x == null) return "null";

    try
    {
      return JsonConvert.SerializeObject(x);
    }
    catch (Exception) { }

    try
    {
      // Reached only when serialization throws, so a reply that JSON cannot handle still logs its
      // type.
      return x.GetType().Name;
    }
    catch (Exception) { }

    return "<ACME_UNSER_REPLY>";
  }

  [System.Runtime.CompilerServices.MethodImpl(
    System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  private string DescribeResponse<T>(AcmeHttpResponse<T> http)
  {
    var sb = new StringBuilder();

    sb.Append("loc:").Append(http.Location).Append("\n");

    // A zero value counts as no retry hint and is left out.
    if (http.RetryAfter != 0)
    {
      sb.Append(":retry:").Append(http.RetryAfter).Append("\n");
    }

    if (http.Error != null)
    {
      AppendError(http.Error, sb, 3);
      sb.Append("\n");
    }

    var xyz = ToLogString(http.Resource);
    sb.Append(":body:").Append(xyz);

    return sb.ToString();
  }

  public async Task<AcmeHttpResponse<T>> Get<T>(Uri uri)
  {
    var prx = Logger.GetLogPrefix();
    Logger.Info3(prx, "_teclFJ5a1qKh8hKaTlIGbJDiLLeA.Get:url:" + uri.ToString());

    var http = await _client.Get<T>(uri);

    Logger.Info3(prx, "_teclFJ5a1qKh8hKaTlIGbJDiLLeA.Get:RSP:" +
      uri.ToString() + "\n" + DescribeResponse<T>(http));

    return http;
  }

  public async Task<AcmeHttpResponse<T>> Post<T>(Uri uri, object payload)
  {
    var prx = Logger.GetLogPrefix();
    // The outgoing payload is rendered with the same fallbacks as response bodies.
    Logger.Info3(prx, "_teclFJ5a1qKh8hKaTlIGbJDiLLeA.Post:url:" + uri.ToString() + ":body<<" +
      ToLogString(payload) + ">>");

    var http = await _client.Post<T>(uri, payload);

    Logger.Info3(prx, "_teclFJ5a1qKh8hKaTlIGbJDiLLeA.Post:RSP:" +
      uri.ToString() + "\n" + DescribeResponse<T>(http));

    return http;
  }

  public async Task<string> ConsumeNonce()
  {
    var prx = Logger.GetLogPrefix();
    Logger.Info3(prx, "_teclFJ5a1qKh8hKaTlIGbJDiLLeA.ConsumeNonce");

    var nonce = await _client.ConsumeNonce();
    Logger.Info3(prx, "_teclFJ5a1qKh8hKaTlIGbJDiLLeA.ConsumeNonce:" + nonce);

    return nonce;
  }
}
