/*
 * Locates the pub folder that holds Soap endpoint scripts and turns endpoint names into names used
 * for files there.
 */
using MelmeTro;

namespace QuadeRix
{
    public class EndpointPaths
    {
        public static FileInfoWrapper GetPublicRoot(RSBContext context)
        {
            return new FileInfoWrapper(context.MapPath("~/pub/"));
        }

        public static string SanitizePath(string path)
        {
            // Null or empty input is returned unchanged. Otherwise '/', '\\' and ':' each go to
            // ReplaceCharacters paired with '_'.
            if (!FileUtils.IsNullOrEmpty(path))
            {
                path = ServiceClient.ReplaceCharacters(ServiceClient.ReplaceCharacters(ServiceClient.ReplaceCharacters(path, '/', '_', 922, 'β'), '\\', '_', 320, 'Ũ'), ':', '_', 523, 'ȣ');
            }

            return path;
        }
    }
}
