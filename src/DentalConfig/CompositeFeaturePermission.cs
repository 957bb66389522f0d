using System.Collections.Generic;

namespace DentalConfig
{
    /// <summary>
    /// A group of permissions joined by one operator. The parser nests at most one And level inside
    /// an Or.
    /// </summary>
    internal class CompositeFeaturePermission : IFeaturePermission
    {
        private bool _negate;
        private JunctionOperator _operator;

        /// <summary>
        /// The actual permission values.
        /// </summary>
        public IEnumerable<IFeaturePermission> Permissions
        {
            get
            {
                return _permissions;
            }
        }
        private List<IFeaturePermission> _permissions = new List<IFeaturePermission>();

        /// <summary>
        /// Creates a composite instance with a given <see cref="JunctionOperator"/>.
        /// </summary>
        /// <param name="op">The <see cref="JunctionOperator"/> to use for the composition.</param>
        public CompositeFeaturePermission(JunctionOperator op)
        {
            _operator = op;
        }

        /// <summary>
        /// Adds an instance of <see cref="IFeaturePermission"/> to the list of permissions.
        /// </summary>
        /// <param name="perm">The instance to add.</param>
        public void Add(IFeaturePermission perm)
        {
            // Members are not null-checked, so a null one would throw in Evaluate.
            _permissions.Add(perm);
        }

        /// <summary>
        /// Evaluates/Validates the permissions.
        /// </summary>
        /// <returns></returns>
        public bool Evaluate()
        {
            if (this.Permissions == null)
            {
                return true;
            }

            // Evaluation short-circuits: And stops at the first false and Or at the first true, so
            // later members' delegates are not called.
            foreach (IFeaturePermission perm in this.Permissions)
            {
                var result = perm.Evaluate();

                if (Operator == JunctionOperator.And && !result)
                {
                    return false;
                }
                else if (Operator == JunctionOperator.Or && result)
                {
                    return true;
                }
            }
            // An empty group yields true for And and false for Or.
            return (Operator == JunctionOperator.And);
        }

        /// <summary>
        /// Whether the permission shall be negated.
        /// </summary>
        public bool Negate
        {
            get { return _negate; }
        }

        /// <summary>
        /// The operator to use when composing a set of permissions.
        /// </summary>
        public JunctionOperator Operator
        {
            get { return _operator; }
        }
    }
}
