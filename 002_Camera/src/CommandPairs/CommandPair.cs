/*
 * Holds two read-only command strings, set once by the constructor and read back through separate
 * getters, and can duplicate itself through ICloneable.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace CommandPairs
{
    [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "Used for Serialization")]
    internal sealed class CommandPair : PgVwwchtAe4BZdWsOk.PopeVJucRYnjkN51w6, ICloneable
    {
        private readonly string _secondPart;
        private readonly string _firstPart;

        public CommandPair(string firstPart, string secondPart)
        {
            _firstPart = firstPart;
            _secondPart = secondPart;
        }

        public string GetSecondPart()
        {
            return _secondPart;
        }

        public string GetFirstPart()
        {
            return _firstPart;
        }

        public object Clone()
        {
            // string.Clone returns the same instance, so the new pair shares its string objects
            // with the original.
            return new CommandPair((string)_firstPart.Clone(), (string)_secondPart.Clone());
        }
    }
}
