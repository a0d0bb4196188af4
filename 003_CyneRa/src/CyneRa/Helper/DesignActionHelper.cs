/*
 * Adapts synchronous work to UniTask and checks tags for duplicates. The FromResultOf pair run
 * their delegate immediately and turn a thrown exception into a faulted task, so callers see the
 * error when awaiting rather than at the call.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DataModel;

namespace CyneRa.Helper
{
    public static class DesignActionHelper
    {
        public static UniTask FromResultOf(Action action)
        {
            try
            {
                action();
                return UniTask.CompletedTask;
            }
            catch (Exception exception)
            {
                return UniTask.FromException(exception);
            }
        }

        public static UniTask<T> FromResultOf<T>(Func<T> func)
        {
            try
            {
                return UniTask.FromResult(func());
            }
            catch (Exception exception)
            {
                return UniTask.FromException<T>(exception);
            }
        }

        /// <summary>
        /// Two tags match when both text and userID are equal; a null list or a null tag gives
        /// false.
        /// </summary>
        public static bool TagExists(in List<DataModelTag> tagDatas, in DataModelTag newTag)
        {
            if (tagDatas is null || newTag is null)
            {
                return false;
            }

            foreach (var tag in tagDatas)
            {
                if (tag.text == newTag.text && tag.userID == newTag.userID)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
