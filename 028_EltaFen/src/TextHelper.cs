/// <summary>
/// IsBlank is true for null or when M maps the text to ""; ToText turns null into "".
/// </summary>
internal sealed class TextHelper
{
	public static bool IsBlank(string value)
	{
		return value == null || S3FileService.S3Location.StringEquals<string, string>(AssemblyNames.M<string>(value, 527, 628), "", 104, 18);
	}

	public static string ToText(object value)
	{
		return value == null ? "" : AesCounter.FormatValue<object>(value, 331, 270);
	}
}
