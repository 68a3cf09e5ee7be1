using System;
using System.Collections.Generic;

namespace Camera.Settings2.IPCameraModels
{
    /// <summary>
    /// Encapsulates movement urls
    /// </summary>
    [Serializable]
    internal sealed class MovementUrls : ICloneable
    {
        #region Private data

        /// <summary>
        /// Movement urls
        /// </summary>
        private readonly IDictionary<MovementDirection, IList<string>> _movementUrls;

        #endregion Private data

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="MovementUrls" /> class.
        /// </summary>
        /// <param name="movementUrls">Movement urls</param>
        public MovementUrls(IDictionary<MovementDirection, IList<string>> movementUrls)
        {
            // The dictionary is kept as passed, not copied, so later changes by the caller show
            // through here; it may be null, which GetMovementUrl treats as no directions.
            _movementUrls = movementUrls;
        }

        #endregion Construction

        /// <summary>
        /// Gets list of movement urls for specified direction. 
        /// </summary>
        /// <param name="direction">Movement direction</param>
        /// <returns>List of movement urls for specified direction. Null list if the direction is unsupported.</returns>
        public IEnumerable<string> GetMovementUrl(MovementDirection direction)
        {
            // A null dictionary means the model has no movement addresses at all, so every
            // direction yields null rather than throwing.
            if (_movementUrls == null)
                return null;

            IList<string> urls;
            // TryGetValue leaves urls null for a missing direction, which is how an unsupported
            // direction is reported to the caller.
            _movementUrls.TryGetValue(direction, out urls);
            return urls;
        }

        #region ICloneable Members

        /// <summary>
        /// Clones this instance.
        /// 
        /// This is shallow copy. No need to perform deep copy of _movementUrls because it is 
        /// read-only
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // Only the dictionary is copied; the url lists inside are shared with the original. A
            // null dictionary stays null.
            return new MovementUrls(_movementUrls != null ? new Dictionary<MovementDirection, IList<string>>(_movementUrls) : null);
        }

        #endregion ICloneable Members
    }
}
