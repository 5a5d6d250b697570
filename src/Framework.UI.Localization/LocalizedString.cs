namespace Framework.UI.Localization
{
	public class LocalizedString
	{
		
		public static string GetStringResource (string key)
		{
			var value = (string) null;

			try
			{
				value = Strings.ResourceManager.GetString(key, Strings.Culture);
			}
			catch
			{
				
			}

			if (value == null)
			{
				// Missing keys and failed lookups both return this fixed placeholder, so callers
				// cannot tell them apart here; use DoesStringResourceExist.
				value = "%s%";
			}

			return value;
		}

		public static bool DoesStringResourceExist(string key)
		{
			var value = (string)null;

			try
			{
				value = Strings.ResourceManager.GetString(key, Strings.Culture);
			}
			catch
			{

			}

			return value != null;

		}

		public static string GetStringResourceIfInsideCurlies (string possibleKey)
		{
			var returnValue = possibleKey;

			// A null argument throws here.
			if (possibleKey.Trim().StartsWith("{") && possibleKey.Trim().EndsWith("}"))
			{
				// Every brace is removed, not just the outer pair, so "{a{b}" looks up "ab".
				// Surrounding whitespace is trimmed from the key, as it is for the check.
				returnValue = GetStringResource(possibleKey.Trim().Replace("{","").Replace("}",""));
			}

			return returnValue;
		}
	}
}
