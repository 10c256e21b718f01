/*
 * Reads a packed binary library into sheets and movie clips by consuming one stream strictly in
 * sequence. The stream holds a header, a string table, sheets with their images, a table of shared
 * frame entries, frames that point into that table, and finally clips that point into the frame
 * table, each with its labels. Later sections refer to earlier ones only by UInt16 index, so every
 * read must follow the file's order. The prefix is prepended to image names, entry templates and
 * clip names, but not to sheet, entry or label names.
 */
using System;
using System.IO;

namespace RALTAVIO
{
    public class BinaryLibraryLoader
    {
        public static Library Load(ITK421ResourceLoader platformLoader, string resource, string basePath = "", string prefix = "")
        {
            // The path is basePath and resource joined by Path.Combine, and the whole resource is
            // in memory before any parsing starts.
            var data = platformLoader.LoadBinaryResource(Path.Combine(basePath, resource));

            using (MemoryStream ms = new MemoryStream(data))
            using (BinaryReader reader = new BinaryReader(ms))

            {
                // Header
                Int32 metadata = reader.ReadInt32();
                Int32 size = reader.ReadInt32();

                // String header
                UInt16 stringCount = reader.ReadUInt16();
                // The string table is one-based, so slot 0 stays null. An index of 0 anywhere
                // below yields a null name, and prefix + null gives just the prefix. Each string
                // is stored as a UInt16 byte length followed by that many UTF-8 bytes.
                string[] strings = new string[stringCount + 1];
                {
                    for (int i = 1; i <= stringCount; i++)
                    {
                        UInt16 stringSize = reader.ReadUInt16();
                        strings[i] = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(stringSize));
                    }
                }

                // Sheet Data
                UInt16 sheetCount = reader.ReadUInt16();
                Sheet[] sheets = new Sheet[sheetCount];
                {
                    for (int i = 0; i < sheetCount; i++)
                    {
                        // Size is stored as a float and truncated toward zero by the cast. The
                        // image count read next sizes the array that the inner loop fills, and
                        // each image is a name index, four XY floats, then four UV floats.
                        sheets[i] = new Sheet()
                        {
                            Name = strings[reader.ReadUInt16()],
                            Size = (int)reader.ReadSingle(),
                            Scale = reader.ReadSingle(),
                            Images = new TextureFrame[reader.ReadUInt16()],
                        };
                        for (int j = 0; j < sheets[i].Images.Length; j++)
                        {
                            sheets[i].Images[j] = new TextureFrame()
                            {
                                Name = prefix + strings[reader.ReadUInt16()],
                                XY = new float[] { reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle() },
                                UV = new float[] { reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle() },
                            };
                        }
                        // Bounds are adjusted in place, which needs the Scale and Size read above.
                        sheets[i].FinesseBounds();
                    }
                }

                // Frame Data
                UInt16 frameEntryCount = reader.ReadUInt16();
                // Frame entries are stored once and shared: frames reference them by one-based
                // index, so one FrameEntry object can appear in many frames and clips.
                FrameEntry[] dictionary = new FrameEntry[frameEntryCount + 1];
                {
                    for (UInt16 i = 1; i <= frameEntryCount; i++)
                    {
                        // Arguments are evaluated left to right, matching the file: template
                        // index, name index, x, y, the a, b, c and d matrix terms, alpha, then a
                        // frame number.
                        dictionary[i] = new FrameEntry(
                            prefix + strings[reader.ReadUInt16()],
                            strings[reader.ReadUInt16()],
                            x: reader.ReadSingle(),
                            y: reader.ReadSingle(),
                            a: reader.ReadSingle(),
                            b: reader.ReadSingle(),
                            c: reader.ReadSingle(),
                            d: reader.ReadSingle(),
                            alpha: reader.ReadSingle(),
                            frame: reader.ReadUInt16()
                        );
                    }
                }

                UInt16 frameCount = reader.ReadUInt16();
                // Frames are one-based and hold only references, so a clip that repeats a frame
                // index reuses the same Frame object.
                Frame[] frames = new Frame[frameCount + 1];
                {
                    for (UInt16 i = 1; i <= frameCount; i++)
                    {
                        frames[i] = new Frame()
                        {
                            FrameEntries = new FrameEntry[reader.ReadUInt16()]
                        };
                        for (int j = 0; j < frames[i].FrameEntries.Length; j++)
                        {
                            frames[i].FrameEntries[j] = dictionary[reader.ReadUInt16()];
                        }
                    }
                }

                UInt16 movieCount = reader.ReadUInt16();
                LibraryClip[] movieClips = new LibraryClip[movieCount];
                for (int i = 0; i < movieClips.Length; i++)
                {
                    movieClips[i] = new LibraryClip()
                    {
                        Name = prefix + strings[reader.ReadUInt16()],
                        Frames = new Frame[reader.ReadUInt16()],
                    };
                    for (int j = 0; j < movieClips[i].Frames.Length; j++)
                    {
                        movieClips[i].Frames[j] = frames[reader.ReadUInt16()];
                    }
                    // Labels store only a name and a first frame. SetOrderedLabels derives each
                    // LastFrame from the next label's start, so the file must list labels in
                    // ascending frame order.
                    FrameLabel[] labels = new FrameLabel[reader.ReadUInt16()];
                    for (int j = 0; j < labels.Length; j++)
                    {
                        labels[j] = new FrameLabel()
                        {
                            Name = strings[reader.ReadUInt16()],
                            FirstFrame = reader.ReadUInt16(),
                        };
                    }
                    movieClips[i].SetOrderedLabels(labels);
                }

                return new Library()
                {
                    sheets = sheets,
                    movieclips = movieClips,
                };
            }
        }
    }
}
