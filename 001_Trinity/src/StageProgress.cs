/*
 * Serializable record of one stage's progress over three difficulties, each holding five slots of
 * stars, chests and best times as ints. A star counts as earned when its value is nonzero. Count,
 * TotalCount and Star read only the Stars arrays, and return 0 or false for an index at or past an
 * array's length.
 */
using System;

[Serializable]
public class StageProgress
{
    [Serializable]
    public class DifficultyProgress
    {
        /// <summary>
        /// Sizes all three arrays, so a chest or best time shares its star's index.
        /// </summary>
        public const int MaxStars       = 5;

        public int[] Stars              = null;
        public int[] Chests             = null;
        public int[] BestTimes          = null;

        public DifficultyProgress()
        {
            Stars       = new int[MaxStars];
            Chests      = new int[MaxStars];
            BestTimes   = new int[MaxStars];

            for (int i = 0; i < Stars.Length; ++i)
            {
                Stars[i]        = 0;
                Chests[i]       = 0;
                BestTimes[i]    = 0;
            }
        }

        /// <summary>
        /// Counts nonzero star slots, for example {1, 0, 2, 0, 0} gives 2.
        /// </summary>
        public int Count()
        {
            int Count = 0;

            if (null != Stars) {
                for (int i = 0; i < Stars.Length; ++i) {
                    if (0 != Stars[i]) {
                        ++Count;
                    }
                }
            }

            return Count;
        }
    }

    public const int MaxDifficulties    = 3;

    public DifficultyProgress[] Difficulty = null;

    public StageProgress()
    {
        Difficulty = new DifficultyProgress[MaxDifficulties];

        for (int i = 0; i < Difficulty.Length; ++i) {
            Difficulty[i] = new DifficultyProgress();
        }
    }

    /// <summary>
    /// Sums Count over all difficulties, at most 3 times 5 = 15.
    /// </summary>
    public int TotalCount()
    {
        int Count = 0;

        if (null != Difficulty) {
            for (int i = 0; i < Difficulty.Length; ++i) {
                Count += Difficulty[i].Count();
            }
        }

        return Count;
    }

    public int Count(int difficulty)
    {
        int Count = 0;

        if (null != Difficulty && Difficulty.Length > difficulty) {
            Count = Difficulty[difficulty].Count();
        }

        return Count;
    }

    public bool Star(int difficulty, int starIndex)
    {
        if (null != Difficulty && Difficulty.Length > difficulty && null != Difficulty[difficulty].Stars && Difficulty[difficulty].Stars.Length > starIndex) {
            // Any nonzero value counts as earned.
            return !(0 == Difficulty[difficulty].Stars[starIndex]);
        }

        return false;
    }
}
