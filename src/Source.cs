using UnityEngine;


namespace AntWorld
{
    /// <summary>
    /// Where the ant can take something, one piece at a time: each piece is taken once and stays gone for
    /// good, which the story remembers. The piece taken is the one nearest the ant (PointNear, below, is
    /// used for the prompt, so it points at that one). "notAfter" keeps the thing away once a story mark
    /// is set.
    /// </summary>
    public class Source : Interactable
    {
        [Tooltip("The id of the item the ant gets here.")]
        public string gives;
        public Story story;
        public Inventory inventory;
        [Tooltip("The ant takes none while it already has this many.")]
        public int most = 1;
        [Tooltip("A mark of the story. Once it is set there is no more to be had here (the creature that wanted it has been helped). Empty: always.")]
        public string notAfter = "";
        [Tooltip("The pieces that lie here to be taken, and where each one is, in world space.")]
        public GameObject[] pieces = new GameObject[0];
        public Vector3[] places = new Vector3[0];
        [Tooltip("What says that a piece taken here has been used up: a mark of the story with its value (\"button=1\"), or an item made of one that the ant has (\"has:swab\"). With what the ant still carries this says how many pieces must be gone, which puts a saved game right that does not say it itself.")]
        public string[] usedUp = new string[0];

        [Tooltip("Where the map marks this with a red dot, once the ant has been near, for as long as there is something to take. Empty: a dot at each piece. Something with a great many pieces has a few places of its own instead (the bath mat's fringe: the middle of each of its two rows); each stands for the pieces nearest to it.")]
        public Vector3[] dots = new Vector3[0];

        /// <summary>The story's mark of a piece having been taken, one for each piece.</summary>
        private string Mark(int piece)
        {
            // Rebuilt when the number of pieces changes, so an index is never out of step with the
            // names.
            if (_marks == null || _marks.Length != pieces.Length)
            {
                _marks = new string[pieces.Length];
                for (int p = 0; p < _marks.Length; p++)
                {
                    // Marks are keyed by item id and index; two sources giving the same item share
                    // marks, and reordering pieces moves which one a saved game counts as gone.
                    _marks[p] = gives + ".gone." + p;
                }
            }
            return _marks[piece];
        }

        /// <summary>Whether one of the pieces has been taken.</summary>
        private bool Gone(int piece)
        {
            // With no story, nothing is ever gone, so every piece stays and Left equals the count.
            return story != null && story[Mark(piece)] != 0;
        }

        /// <summary>How many are left.</summary>
        private int Left
        {
            get
            {
                int n = 0;
                for (int p = 0; p < pieces.Length; p++)
                {
                    if (!Gone(p))
                    {
                        n += 1;
                    }
                }

                return n;
            }
        }

        public override bool Open
        {
            get
            {
                // An empty notAfter, or no story, never closes the source; the ant also stops at
                // "most" carried.
                return inventory != null && inventory.Count(gives) < most && Left > 0
                    && (notAfter.Length == 0 || story == null || story[notAfter] == 0);
            }
        }
        /// <summary>The nearest of the pieces still left, or -1 when none is.</summary>
        private int Nearest(Vector3 from)
        {
            int best = -1;
            float bestD = float.MaxValue;
            // Pieces without a place are never chosen, so a shorter places array leaves its
            // trailing pieces untakeable.
            for (int p = 0; p < pieces.Length && p < places.Length; p++)
            {
                if (Gone(p))
                {
                    continue;
                }

                var d = (places[p] - from).sqrMagnitude;
                if (d < bestD)
                {
                    bestD = d;
                    best = p;
                }
            }

            return best;
        }

        public override int Spots { get { return dots.Length == 0 ? Mathf.Min(pieces.Length, places.Length) : dots.Length; } }
        public override Vector3 Spot(int index) { return dots.Length == 0 ? places[index] : dots[index]; }
        /// <summary>With its own dots each is open while the source is; otherwise each is its piece's.</summary>
        public override bool SpotOpen(int index) { return Open && (dots.Length != 0 || !Gone(index)); }
        /// <summary>The distance to a dot, or to the nearest of the pieces it stands for.</summary>
        public override float SpotAway(int index, Vector3 from)
        {
            if (dots.Length == 0)
            {
                return base.SpotAway(index, from);
            }

            // Which dot each of the pieces is nearest, and so stands for it. That cannot change, so it is
            // worked out once rather than every time the spots are laid out.
            if (_dotOf == null || _dotOf.Length != places.Length)
            {
                _dotOf = new int[places.Length];
                for (int p = 0; p < places.Length; p++)
                {
                    // Each place starts at dot 0 and moves only to a strictly nearer dot, so on a
                    // tie the lower index keeps it.
                    for (int d = 1; d < dots.Length; d++)
                    {
                        // Squared distances order the same as distances, which avoids a square
                        // root per pair.
                        if ((dots[d] - places[p]).sqrMagnitude < (dots[_dotOf[p]] - places[p]).sqrMagnitude)
                        {
                            _dotOf[p] = d;
                        }
                    }
                }
            }

            // The dot itself is counted too, so a dot with no pieces still has a distance.
            var near = (dots[index] - from).sqrMagnitude;
            for (int p = 0; p < places.Length; p++)
            {
                if (_dotOf[p] == index)
                {
                    near = Mathf.Min(near, (places[p] - from).sqrMagnitude);
                }
            }

            return Mathf.Sqrt(near);
        }

        public override Vector3 PointNear(Vector3 ant)
        {
            var p = Nearest(ant);
            // With no piece left the interactable's own point is used.
            return p < 0 ? Point : places[p];
        }

        private void Start()
        {
            if (story != null)
            {
                story.Changed += Show;
                story.Restored += Loaded;
            }

            // Settled on the first Update too, not only after a restore, so a save that lacks the
            // marks is put right at start.
            _loaded = true;
            Show();
        }

        private void OnDestroy()
        {
            if (story == null)
            {
                return;
            }

            story.Changed -= Show;
            story.Restored -= Loaded;
        }

        /// <summary>A saved game's story was restored: the pieces are settled with it on the next Update.</summary>
        private void Loaded()
        {
            _loaded = true;
        }

        private void Update()
        {
            if (!_loaded)
            {
                return;
            }

            _loaded = false;

            if (story == null)
            {
                return;
            }

            // What the ant carries and what it has used up are counted as taken, so pieces are marked
            // gone until as many are gone as that.
            int gone = pieces.Length - Left;
            int wanted = (inventory != null ? inventory.Count(gives) : 0) + UsedUp();
            for (int p = 0; p < pieces.Length && gone < wanted; p++)
            {
                if (!Gone(p))
                {
                    story[Mark(p)] = 1;
                    gone += 1;
                }
            }

            Show();
        }

        /// <summary>How many of the "usedUp" conditions hold.</summary>
        private int UsedUp()
        {
            int count = 0;
            foreach (var condition in usedUp)
            {
                if (condition.StartsWith("has:"))
                {
                    if (inventory != null && inventory.Has(condition.Substring(4)))
                    {
                        count += 1;
                    }
                }
                else
                {
                    // The key needs at least one character before '='; "=1" or a non-number value
                    // never counts.
                    int equals = condition.IndexOf('=');
                    int value;
                    if (equals > 0 && int.TryParse(condition.Substring(equals + 1), out value)
                        && story[condition.Substring(0, equals)] == value)
                    {
                        count += 1;
                    }
                }
            }

            return count;
        }

        private void Show()
        {
            for (int p = 0; p < pieces.Length; p++)
            {
                if (pieces[p] != null)
                {
                    pieces[p].SetActive(!Gone(p));
                }
            }
        }

        public override void Use(Interactor ant)
        {
            if (!Open)
            {
                return;
            }
            // The piece nearest the ant is the one taken.
            int piece = Nearest(ant.Centre);
            // Marking the piece inside Pull, after the nod, makes it vanish as the ant pulls
            // rather than when the button is pressed.
            if (piece >= 0) ant.Do(Pull(ant, piece));
        }

        /// <summary>The piece comes away and the ant gets it.</summary>
        private System.Collections.IEnumerator Pull(Interactor ant, int piece)
        {
            if (ant.motion != null)
            {
                ant.motion.Nod(30f, 0.45f);
            }

            yield return new WaitForSeconds(0.3f);
            if (story != null)
            {
                // The mark is set before the item is given, so a Changed handler never sees the
                // ant holding one more than is gone.
                story[Mark(piece)] = 1;
            }

            ant.Get(gives);

            yield return new WaitForSeconds(0.25f);
        }

        /// <summary>The marks of the pieces, made once.</summary>
        private string[] _marks;

        /// <summary>Which dot each place is nearest, worked out once. Null until first asked.</summary>
        private int[] _dotOf;

        /// <summary>Whether the pieces are to be settled with the story on the next Update.</summary>
        private bool _loaded;
    }
}
