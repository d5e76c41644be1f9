/*
 * Keys the web pages and the synchronization commands share: the Session key and page for an
 * access refusal, and the Application key of the shared BatchEvaluationManager.
 */
namespace ValmeVel.Barcode.SharedData.Constants
{
    public static class Asstd
    {
        public const string AccessDeniedMessageName = "Barcode.AccessDeniedMessage";
        public const string AccessDeniedURL = "~/Barcode/AccessDenied.aspx";
        public const string BatchEvaluationManager = "Barcode.BatchEvaluationManager";

        /// <summary>
        /// Stored as an int in the Session under AccessDeniedMessageName and read back by the
        /// AccessDenied page as its own ErrorMessage, so the first three keep its numbers.
        /// </summary>
        public enum ErrorState
        {
            NoPermissionToViewPage = 0,
            NoPermissionToLoadItem = 1,
            None = 2,
            Tampered = 3
        }
    }
}
