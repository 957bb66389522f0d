/*
 * Sources for resolving path variables: environment only, or registry or environment.
 */
using System;

namespace welnodor
{
    public enum PathVariableSubstitution
    {
        Environment,
        RegistryOrEnvironment
    }
}
