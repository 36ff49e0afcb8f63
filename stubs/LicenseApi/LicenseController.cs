/*
 * Stand-in for LicenseApi, the maker's licence service, which no registry serves. It is not a
 * licence check: it always refuses, so every run is the demo (Trial) edition and every per-item
 * request is over the limit. No key, setting or date changes its answers.
 */
namespace LicenseApi
{
    public enum ToolVersion
    {
        Trial,
        Basic,
        Pro,
        ProLicenseExpire
    }

    public enum ItemStatus
    {
        LimitExceed
    }

    public class LicenseController
    {
        public LicenseController(string toolId, string toolName)
        {
        }

        /// <summary>
        /// Answers Trial whatever the timeout, as a service that cannot confirm a licence does.
        /// </summary>
        public ToolVersion GetLicenceStatus(int timeout)
        {
            return ToolVersion.Trial;
        }

        /// <summary>
        /// Refuses every item; the caller's default error message is left as it is.
        /// </summary>
        public ItemStatus GetItemStatusOnAddItem(string moduleId, string moduleName, string itemPath,
            ref string errorMessage)
        {
            return ItemStatus.LimitExceed;
        }
    }
}
