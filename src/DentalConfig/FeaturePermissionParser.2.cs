/*
 * Turns a permission string into a tree of IFeaturePermission objects that is evaluated against a
 * feature check delegate. Parse splits the string first on ';' into alternatives and then on ','
 * into required names, so the tree has at most two levels: an Or node whose children are And nodes
 * or leaves. Only leaves call the delegate, and only when evaluated, so feature state and expiry
 * are read at evaluation time, not while parsing. Malformed input raises
 * FeatureExpressionParseException.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace DentalConfig
{
    public class FeatureExpressionParseException : Exception
    {
        public FeatureExpressionParseException() : base()
        {
        }
        public FeatureExpressionParseException(string ex) : base(ex)
        {
        }
    }

    internal class FeaturePermissionParser
    {
        private const string Conjunction_Placeholder = ",";
        private const string Disjunction_Placeholder = ";";

        /// <summary>
        /// Parses the given permission string into an IFeaturePermission.
        /// The outer scope is a disjunction of alternatives separated by ';'.
        /// Each alternative is a conjunction of features separated by ','.
        /// A leading '!' negates a single feature.
        /// Example: "a,b;!c" means (a AND b) OR (NOT c).
        /// 
        /// Syntax:
        /// , = AND
        /// ; = OR
        /// ! = NOT
        /// </summary>
        /// <returns>Returns an IFeaturePermission instance on which one could call 'Evaluate()', or null.</returns>
        public static IFeaturePermission Parse(string permissionsString, FeatureEnabledCheckDelegate checkDelegate)
        {
            if (permissionsString == null)
            {
                throw new FeatureExpressionParseException("null");
            }

            if (checkDelegate == null)
            {
                throw new FeatureExpressionParseException("null2");
            }

            // Because of the trim, "  a  " is parsed as "a", and an all-whitespace string reaches
            // CreateFromPrimitive and throws its empty-name error.
            permissionsString = permissionsString.Trim();

            CompositeFeaturePermission orPermissions = null;

            if (permissionsString.Contains(Conjunction_Placeholder) || permissionsString.Contains(Disjunction_Placeholder))
            {
                // Outer scope is always Disjunction
                orPermissions = new CompositeFeaturePermission(JunctionOperator.Or);

                // RemoveEmptyEntries drops empty alternatives, so "a;;b" has two and ";" has none
                // and throws below. An alternative of only spaces, as in "a; ;b", is kept and then
                // throws in CreateFromPrimitive.
                var featureAlternatives = permissionsString.Split(new[] { Disjunction_Placeholder },
                    StringSplitOptions.RemoveEmptyEntries);

                if (featureAlternatives.Length == 0)
                {
                    throw new FeatureExpressionParseException("FeaturePermissionEvalutesToEmptyDisjunction:" +
                                                              permissionsString);
                }

                // For example, "a, b ; !c" splits into "a, b " and " !c". The first becomes an And
                // node over a and b, the second a negated leaf for c, and both go under the Or
                // node.
                foreach (var alternativesFeatureSet in featureAlternatives)
                {
                    // The or elements of a list is conjunction
                    // only the or expressions are allowed to express more complex expressions
                    // like (a && b) || (c && d)
                    if (alternativesFeatureSet.Contains(Conjunction_Placeholder))
                    {
                        // An alternative made only of commas, as in "," or "a;,", splits into
                        // nothing and reaches the else branch that throws.
                        var featureNecessities = alternativesFeatureSet.Split(new[] { Conjunction_Placeholder },
                            StringSplitOptions.RemoveEmptyEntries);
                        if (featureNecessities.Any())
                        {
                            var andPermissions = new CompositeFeaturePermission(JunctionOperator.And);
                            foreach (var featureNecessity in featureNecessities)
                            {
                                andPermissions.Add(CreateFromPrimitive(featureNecessity, checkDelegate));
                            }

                            if (andPermissions.Permissions.Any())
                            {
                                orPermissions.Add(andPermissions);
                            }
                        }
                        else
                        {
                            throw new FeatureExpressionParseException("FeaturePermissionEvalutesToEmptyDisjunction:" +
                                                                      alternativesFeatureSet);
                        }
                    }
                    else
                    {
                        var primitiveFeatureObj = CreateFromPrimitive(alternativesFeatureSet, checkDelegate);
                        if (primitiveFeatureObj != null)
                        {
                            orPermissions.Add(primitiveFeatureObj);
                        }
                    }
                }
            }

            // No special operators inside the given permission string
            else
            {
                // Without delimiters the result is a single leaf, and no Or node is built.
                return CreateFromPrimitive(permissionsString, checkDelegate);
            }

            if (!orPermissions.Permissions.Any())
            {
                return null;
            }

            return orPermissions;
        }

        /// <summary>
        /// Converts a primitive string (without any delimiters ',' ';') into a FeaturePermission.
        /// </summary>
        private static IFeaturePermission CreateFromPrimitive(string primitive, FeatureEnabledCheckDelegate checkDelegate)
        {
            primitive = primitive.Trim();

            if (string.Empty == primitive)
            {
                throw new FeatureExpressionParseException(string.Format("Featurename is empty:'{0}'", primitive));
            }

            // Only one leading '!' is removed. "!!a" gives a negated leaf named "!a", and "! a"
            // gives a negated leaf named "a" because the rest is trimmed.
            bool invert = primitive.StartsWith("!");

            string featurename = primitive.Substring(invert ? 1 : 0).Trim();

            // A lone "!" is rejected here, because nothing is left after the mark.
            if (string.Empty == featurename)
            {
                throw new FeatureExpressionParseException(string.Format("Featurename is empty:'{0}'", primitive));
            }

            // Every path either builds a leaf or throws, so this method never returns null.
            return new FeaturePermission(featurename, invert, checkDelegate);
        }
    }

    /// <summary>
    /// Composes IFeaturePermissions (negated or not) via AND or OR operators
    /// </summary>
    internal class CompositeFeaturePermission : IFeaturePermission
    {
        public IEnumerable<IFeaturePermission> Permissions
        {
            get { return _permissions; }
        }

        public void Add(IFeaturePermission perm)
        {
            _permissions.Add(perm);
        }

        /// <summary>
        /// Stops at the first child that decides the result: a false child ends an And node with
        /// false, and a true child ends an Or node with true. When no child decides, an And node
        /// gives true and an Or node gives false, which is also the result for a node with no
        /// children.
        /// </summary>
        public bool Evaluate()
        {
            if (Permissions == null)
                return true;

            foreach (IFeaturePermission p in Permissions)
            {
                bool result = p.Evaluate();
                if (Operator == JunctionOperator.And)
                {
                    if (!result)
                    {
                        return false;
                    }
                }
                else if (Operator == JunctionOperator.Or)
                {
                    if (result)
                    {
                        return true;
                    }
                }
            }

            return Operator == JunctionOperator.And;
        }

        private bool _negate;

        public bool Negate
        {
            get { return _negate; }
        }

        public CompositeFeaturePermission(JunctionOperator op)
        {
            this._operator = op;
        }

        private List<IFeaturePermission> _permissions = new List<IFeaturePermission>();

        private JunctionOperator _operator;

        public JunctionOperator Operator
        {
            get { return _operator; }
        }
    }

    /// <summary>
    /// A non-composite permission that is checked through the feature check delegate
    /// </summary>
    internal class FeaturePermission : IFeaturePermission
    {
        private FeatureEnabledCheckDelegate _checkDelegate;

        public string FeatureName { get; private set; }

        public bool Negate { get; private set; }

        /// <summary>
        /// Leaves have no operator, so reading Operator throws NotSupportedException.
        /// CompositeFeaturePermission.Evaluate only calls Evaluate on its children and never reads
        /// this property.
        /// </summary>
        public JunctionOperator Operator
        {
            get { throw new NotSupportedException(); }
        }

        public FeaturePermission(string name, bool negate, FeatureEnabledCheckDelegate checkDelegate)
        {
            FeatureName = name;
            Negate = negate;
            _checkDelegate = checkDelegate;
        }

        public bool Evaluate()
        {
            DateTime now = DateTime.Now;

            // A feature counts as enabled only when the delegate returns true and its expiry is
            // absent or later than the current local time. Comparing that with Negate by !=
            // inverts the result for negated leaves, so a feature that is enabled but expired
            // yesterday gives false, or true when negated.
            return (_checkDelegate(FeatureName, out var expiryTime) && (!expiryTime.HasValue || expiryTime.Value > now)) != Negate;
        }
    }
}
