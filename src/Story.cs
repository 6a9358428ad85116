/*
 * Keeps one scene-wide table of named integer marks, reached through a static instance, and raises
 * events when it changes or is reloaded. A mark that was never set reads as zero. Marks writes out
 * only the nonzero marks as sorted "name=value" lines, and Restore rebuilds the table from such
 * lines.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AntWorld
{
    public class Story : MonoBehaviour
    {
        /// <summary>
        /// The most recently awakened instance is stored here, and it is cleared only when that
        /// same instance is destroyed.
        /// </summary>
        public static Story Now { get; private set; }
        public event Action Changed;
        public event Action Restored;


        void Awake()
        {
            Now = this;
        }

        void OnDestroy()
        {
            if (Now == this)
            {
                Now = null;
            }
        }

        public int this[string mark]
        {
            get
            {
                _marks.TryGetValue(mark, out var value);

                return value;
            }
            set
            {
                // Writing a value the mark already holds raises no Changed event. This includes
                // writing 0 to an absent mark.
                if (this[mark] == value)
                {
                    return;
                }

                _marks[mark] = value;

                Changed?.Invoke();
            }
        }

        public string[] Marks()
        {
            var lines = new List<string>();
            foreach (var pair in _marks)
                if (pair.Value != 0)
                    lines.Add($"{pair.Key}={pair.Value}");
            // The ordinal sort makes the output order the same for the same marks, whatever order
            // the dictionary holds them in.
            lines.Sort(StringComparer.Ordinal);

            return lines.ToArray();
        }

        public void Restore(string[] lines)
        {
            _marks.Clear();
            if (lines != null)
                foreach (var line in lines)
                {
                    // The line is split at its last '=', so "a=b=3" restores mark "a=b" as 3.
                    // Lines with no name or a non-integer value are skipped.
                    var split = line?.LastIndexOf('=') ?? -1;
                    if (split > 0 && int.TryParse(line.Substring(split + 1), out var value))
                        _marks[line.Substring(0, split)] = value;
                }

            Restored?.Invoke();
            Changed?.Invoke();
        }

        readonly Dictionary<string, int> _marks = new();
    }
}
