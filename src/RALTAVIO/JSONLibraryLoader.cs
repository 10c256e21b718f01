/*
 * Builds the same Library structures from a JSON document, where names, frames and frame entries
 * may be written inline or as integer references into a top-level symbols array. A single lookup
 * closure resolves those references and is passed down through the sheet, image, clip, frame and
 * entry builders. Apart from that lookup, the builders mirror the binary layout. Sheets get their
 * bounds adjusted and clips get ordered labels, just as in the binary loader.
 */
using System;
using OpenTK;
using OpenTK.Graphics.ES20;
using System.IO;
using System.Linq;

using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RALTAVIO
{
    public class JSONLibraryLoader
    {
        public static Library Load(ITK421ResourceLoader platformLoader, string resource, string basePath = "", string prefix = "")
        {
            var str = platformLoader.LoadStringResource(Path.Combine(basePath, resource));
            var clip = JsonConvert.DeserializeObject<JObject>(str);

            return Library(clip, prefix);
        }

        static Library Library(JObject clip, string prefix)
        {
            // Build symbol lookup list!
            var symbolList = new List<JToken> ();
            var symList = clip ["symbols"] as JArray;
            if (symList != null) {
                foreach (var item in symList) {
                    symbolList.Add (item);
                }
            }

            var symbols = symbolList.ToArray ();

            // An integer token greater than zero is a one-based symbol index, so 3 resolves to
            // symbols[2]. Any other token comes back unchanged, including 0, negatives, and every
            // token when no symbols array exists.
            var lookup = new Func<JToken,JToken> ((JToken value) => {
                if (symbols.Length > 0 && value.Type == JTokenType.Integer) {
                    var val = (int) value;
                    if (val > 0) {
                        return symbols[val - 1];
                    }
                }
                return value;
            });

            // Load sheets
            var sheets = (from x in clip ["sheets"]
                          select Sheet(x, prefix, lookup)).ToList ();

            // Load movieclips
            var clips = (from x in clip ["movieclips"]
                         select LibraryClip(x, prefix, lookup)).ToList ();

            return new Library {
                sheets = sheets.ToArray (),
                movieclips = clips.ToArray ()
            };
        }

        static Sheet Sheet(JToken sheet, string prefix, Func<JToken, JToken> lookup)
        {
            var sheetObject = new Sheet() {
                Name = (String) lookup(sheet ["name"]),
                Size = (int) sheet ["size"],
                Scale = (float) sheet ["scale"],
                Images = (from x in sheet ["images"] 
                          select TextureFrame (x, prefix, lookup)).ToArray ()
            };

            sheetObject.FinesseBounds();

            return sheetObject;
        }

        static TextureFrame TextureFrame(JToken image, string prefix, Func<JToken,JToken> lookup) {
            return new TextureFrame () {
                Name = prefix + (String)lookup (image ["name"]),
                XY = image ["xy"].ToObject<float[]> (),
                UV = image ["uv"].ToObject<float[]> ()
            };
        }

        static LibraryClip LibraryClip(JToken clip, string prefix, Func<JToken, JToken> lookup)
        {
            var clip2 = new LibraryClip () {
                Name = prefix + (String)lookup (clip ["name"]),
                Frames = (from x in clip ["frames"]
                          select Frame (lookup (x), prefix, lookup)).ToArray ()
            };

            // A labels key is required. Each label object supplies name and frame, and
            // SetOrderedLabels later sets every LastFrame from the following label's start.
            var labels = (from x in clip ["labels"]
                          select new FrameLabel {
                Name = (String)lookup (x ["name"]),
                FirstFrame = (int)x ["frame"],
                LastFrame = (int)x ["frame"]
            }).ToArray ();

            var nextMarker = -1;
            for (int i = labels.Length - 1; i >= 0; i--) {
                labels [i].LastFrame = nextMarker < 0 ? clip2.Frames.Length : nextMarker;
                nextMarker = labels [i].FirstFrame - 1;
            }

            clip2.SetOrderedLabels(labels);

            return clip2;
        }

        static Frame Frame(JToken x, string prefix, Func<JToken,JToken> lookup)
        {
            return new Frame () {
                FrameEntries = (from i in x 
                            select FrameEntry(lookup (i), prefix, lookup)).ToArray ()
            };
        }

        static FrameEntry FrameEntry(JToken frameEntry, string prefix, Func<JToken,JToken> lookup)
        {
            // An entry is a ten-element array: template, name, x, y, a, b, c, d, alpha and frame
            // number. Only the template receives the prefix.
            return new FrameEntry (prefix + (String)lookup (frameEntry [0]),
                                   (String)lookup (frameEntry [1]),
                                   (float)frameEntry [2],
                                   (float)frameEntry [3],
                                   (float)frameEntry [4],
                                   (float)frameEntry [5],
                                   (float)frameEntry [6],
                                   (float)frameEntry [7],
                                   (float)frameEntry [8],
                                   (int)frameEntry [9]);
        }
    }
}
