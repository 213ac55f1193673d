/*
 * Posts a JSON request describing a repository item and returns the server's LinkProblemResponse.
 * The request carries the item's name-and-path, the settings' Title as guid and the given repo
 * guid, and it is sent through PostWithRetry. On failure the exception is logged and turned into a
 * response where possible. A name resolution failure becomes an internet problem, and an HTTP
 * error with a numeric code header becomes an error message.
 */
using System.Runtime.CompilerServices;
using syrinex.logger;

class RemoteRepositoryClient
{
    private readonly DbBackedSettings _settings;

    public RemoteRepositoryClient(DbBackedSettings settings)
    {
        _settings = settings;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public LinkProblemResponse RequestRepoInfo(string[] nameAndPath, string repoGuid)
    {
        var logPrefix = Logger.GetLogPrefix();

        // _settings.Title is sent under the field named guid, next to the caller's repoGuid.
        var encoded = WebHelpers.SerializeJson(new RepoFileInfo()
        {
            nameAndPath = nameAndPath, 
            guid = _settings.Title,
            repoGuid = repoGuid
        });

        try
        {
            // On success the result is whatever the response body deserializes to.
            return
                WebHelpers.DeserializeJson<LinkProblemResponse>(
                        WebHelpers.PostWithRetry(Module.z<string>(-32199448), encoded)
                            .ReadAsString())
                    ;

        }
        catch (System.Exception e)
        {
            Logger.Info2(logPrefix, Module.ad<string>(734608523), e);
            var receivedServerTimesRetriever = new LinkProblemResponse();
            if (e is System.Net.WebException e2)
            {
                if (e2.Status == System.Net.WebExceptionStatus.NameResolutionFailure)
                {
                    // This response carries only isInternetProblem and leaves Error null.
                    return new LinkProblemResponse
                    {
                        isInternetProblem = true
                    };
                }

                // The error response is disposed whether or not it yields a code.
                using (var response = e2.Response)
                {
                    if (response is System.Net.HttpWebResponse httpResponse)
                    {
                        // The code header is parsed with NumberStyles.None in the invariant
                        // culture, so only plain digits are accepted. A missing, signed or
                        // non-numeric header leaves Error null.
                        if(int.TryParse(httpResponse.GetResponseHeader(ServiceConstants.ProfilesFolderName), 
                            System.Globalization.NumberStyles.None,
                            System.Globalization.CultureInfo.InvariantCulture, out var error))
                        {
                            string errorMessage = null;
                            // The parsed number is cast to MenuCommand. Open and Download each get
                            // their own message, and any other number gets a generic one.
                            switch ((MenuCommand)error)
                            {
                                case MenuCommand.Open:
                                    errorMessage = Module.v<string>(280112566);
                                    break;
                                case MenuCommand.Download:
                                    errorMessage = Module.ac<string>(-447182695);
                                    break;
                                default:
                                    errorMessage = Module.q<string>(-9394916);
                                    break;
                            }
                            receivedServerTimesRetriever.Error = errorMessage;
                        }
                    }
                }
            }

            // Apart from name resolution failures and refusals with an error code, which carry
            // their message, every failure returns null, so callers must check for null.
            return receivedServerTimesRetriever.Error == null ? null : receivedServerTimesRetriever;
        }
    }
}
