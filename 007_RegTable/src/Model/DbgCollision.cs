/*
 * Records a problem text and its list of reasons for each DbgKey. Entries are stored in a
 * SortedList keyed and ordered by the key's Name, so two keys with the same Name share one entry.
 */
using System;
using System.Collections;

namespace RegTable.Model
{
    public class ProblemReason
    {
        private string problem;
        private string[] reasons;

        public ProblemReason(string s1, string[] s2)
        {
            problem = s1;
            reasons = s2;
        }

        public string GetProblem()
        {
            return problem;
        }

        public string[] GetReasons()
        {
            return reasons;
        }
    }

    public class DbgProblemCollection
    {
        SortedList probs;

        public DbgProblemCollection()
        {
            probs = new SortedList();
        }

        public void Add(DbgKey key, string problem, string[] reasonList)
        {
            // SortedList.Add throws ArgumentException when an entry for this Name already exists,
            // so callers can check Contains first.
            probs.Add(key.Name, new ProblemReason(problem, reasonList));
        }

        public bool Contains(DbgKey key)
        {
            return probs.Contains(key.Name);
        }

        public int Count
        {
            get
            {
                return probs.Count;
            }
        }

        public ProblemReason this[DbgKey key]
        {
            get
            {
                // A Name with no entry yields null rather than an exception.
                return (ProblemReason)probs[key.Name];
            }
        }
    }
}
