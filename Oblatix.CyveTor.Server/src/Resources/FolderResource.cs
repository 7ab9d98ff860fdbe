  /*
   * Maps a reporting folder onto a flat resource, and returns null when the folder is null.
   */
  using Oblatix.CyveTor.Shared.Reporting;

namespace Oblatix.CyveTor.Server.Resources
{
    public class FolderResource
    {
        public string? FolderId { get; set; }

        public string? DisplayName { get; set; }

        public string? Color { get; set; }

        public string? DisplayKey { get; set; }

        public static FolderResource? Create(ReportFolder? folder)
        {
            return folder == null
                ? null
                : new FolderResource
                {
                    FolderId = folder.SourceId ?? folder.FolderId.ToString(),
                    DisplayName = folder.Name,
                    Color = folder.Color,
                    DisplayKey = folder.Key
                };
        }
    }
}
