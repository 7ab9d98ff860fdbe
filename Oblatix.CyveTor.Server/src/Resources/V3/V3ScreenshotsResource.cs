/*
 * Assembles the screenshot settings resource. Enabled and KeepDays come from the stored
 * ScreenshotsSettings, while blur, maximum size, quality and minimum interval are supplied by the
 * caller. A self link points at the screenshots URI, and the per-environment sequence map is
 * turned into an array of environment entries.
 */
using System.Collections.Generic;
using System.Linq;
using Oblatix.CyveTor.Server.Links;
using Oblatix.CyveTor.Shared.Screenshots.Settings;

namespace Oblatix.CyveTor.Server.Resources.V3
{
    public class V3ScreenshotsResource
    {
        public static V3ScreenshotsResource Create(IUris uris, ScreenshotsSettings screenshotsSettings, bool blur,
            int? maxScreenshotSize, int? quality, int? minInterval,
            Dictionary<string, long?> sequencesByEnvironmentId) => new V3ScreenshotsResource
        {
            Enabled = screenshotsSettings.Enabled,
            KeepDays = screenshotsSettings.KeepDays,
            Blur = blur,
            MaxScreenshotSize = maxScreenshotSize,
            Quality = quality,
            MinInterval = minInterval,
            Links = new[]
            {
                V3Link.Create("self", uris.Screenshots())
            },
            Environments = sequencesByEnvironmentId?.Select(a => V3ScreenshotEnvironment.Create(a.Key, a.Value))
                .ToArray()
        };

        public bool Enabled { get; set; }

        public bool Blur { get; set; }

        public int? KeepDays { get; set; }

        public int? MaxScreenshotSize { get; set; }

        public int? Quality { get; set; }

        public int? MinInterval { get; set; }

        public V3Link[] Links { get; set; }

        /// <summary>
        /// Null when Create received no sequence map, because the ?. skips both Select and ToArray.
        /// Otherwise there is one entry per key: {"a": 5, "b": null} gives two entries, the second
        /// with a null Sequence.
        /// </summary>
        public V3ScreenshotEnvironment[] Environments { get; set; }
    }
}
