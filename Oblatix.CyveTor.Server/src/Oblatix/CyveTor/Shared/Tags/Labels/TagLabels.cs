using System;
using System.Linq;

namespace Oblatix.CyveTor.Shared.Tags.Labels
{
    /// <summary>
    /// Labels are tags that start with ':' and mark a combination, such as ":billable".
    /// </summary>
    public static class TagLabels
    {
        public const string Billable = ":billable";

        public static bool IsBillable(string tagCombination) =>
            TagUtil.GetAllSingleTagsInSingleCasingFromTagCombination(tagCombination).Contains(Billable, StringComparer.OrdinalIgnoreCase);
    }
}
