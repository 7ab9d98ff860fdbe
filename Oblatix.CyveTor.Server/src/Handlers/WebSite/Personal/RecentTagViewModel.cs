/*
 * Immutable view of a recently used tag set with its notes, order, color and billable flag; both
 * display fields are derived once in the constructor.
 */
using Oblatix.CyveTor.Shared.Tags;

namespace Oblatix.CyveTor.Server.Handlers.WebSite.Personal
{
  public class RecentTagViewModel
  {
    public string[] Tags { get; }

    public string DisplayName { get; }

    public string Notes { get; }

    public string NotesDisplay { get; }

    public int Order { get; }

    public string Color { get; }

    public bool IsBillable { get; }

    public RecentTagViewModel(string[] tags, string notes, int order, string color, bool isBillable)
    {
      this.Tags = tags;
      this.Notes = notes;
      this.Order = order;
      this.Color = color;
      this.IsBillable = isBillable;
      this.NotesDisplay = this.GetNotesDisplay(notes);
      this.DisplayName = TagUtil.GetDisplayKey(tags);
    }

    /// <summary>
    /// Notes longer than 50 characters are cut to the first 50 plus "...", so a 60-character note
    /// shows as 53 characters. Null, empty or short notes pass through unchanged.
    /// </summary>
    private string GetNotesDisplay(string notes)
    {
      return string.IsNullOrEmpty(notes) || notes.Length <= 50 ? notes : notes.Substring(0, 50) + "...";
    }
  }
}
