/*
 * Wraps a list of articulation options with three constructors; only the params-array one drops
 * duplicates, judged by Contains.
 */
namespace dorlaNia.Model
{
    using System.Collections.Generic;

    public class ArticulationOptionCollection : List<ArticulationOption>
    {
        public ArticulationOptionCollection(IEnumerable<ArticulationOption> options)
        {
            // A null sequence gives an empty list; duplicates are kept as given.
            if (options != null)
            {
                this.AddRange(options);
            }
        }

        public ArticulationOptionCollection(ArticulationOption option)
        {
            this.Add(option);
        }

        public ArticulationOptionCollection(params ArticulationOption[] options)
        {
            if (options != null)
            {
                for (int i = 0; i < options.Length; ++i)
                {
                    // For [a, b, a] the list becomes [a, b].
                    if (!this.Contains(options[i]))
                    {
                        this.Add(options[i]);
                    }
                }
            }
        }
    }
}
