/*
 * Extension on int: scans the projections in order and returns the first whose Id equals the
 * receiver, or null when none match. Call it as id.GetById(projections).
 */
namespace CYDANO.Business.Components.TaskProcessor.Helpers
{
    #region Using Directives

    using System.Collections.Generic;
    using Shared.Data;

    #endregion

    public static class MediaFileProjectionsListHelper
    {
        public static MediaFileProjection GetById(this int id, IEnumerable<MediaFileProjection> mediaFileProjections)
        {
            foreach (MediaFileProjection mediaFileProjection in mediaFileProjections)
            {
                if (mediaFileProjection.Id == id)
                    return mediaFileProjection;
            }

            return null;
        }
    }
}
