/*
 * Normalizes endpoints by trimming all trailing slashes from a string or from a Uri's text.
 */
using System;

namespace RenraRa.AllaBex.ServiceModel.WebHooks;

internal static class UriExtensions
{
	public static string ToNormalizedUri(this string uri)
	{
		return uri.TrimEnd('/');
	}

	public static string ToNormalizedString(this Uri uri)
	{
		return uri.ToString().ToNormalizedUri();
	}
}
