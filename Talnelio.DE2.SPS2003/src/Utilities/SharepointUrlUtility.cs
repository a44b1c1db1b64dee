/*
 * Measures a target URL plus a folder name from the first "sites/" segment onward, and counts the
 * whole URL when that segment is absent.
 */
namespace Talnelio.DE2.SPS2003.Utilities {
    public static class SharepointUrlUtility {
        public static int GetUrlLengthForValidation(string targetUrl, string folderName) {
            int startIndex = Limit(targetUrl.IndexOf("sites/", System.StringComparison.OrdinalIgnoreCase), 0);
            return targetUrl.Length + folderName.Length - startIndex;
        }

        private static int Limit(int value, int min = 0, int max = 9999) {
            if (value < min) {
                return min;
            }
            if (value > max) {
                return max;
            }
            return value;
        }
    }
}
