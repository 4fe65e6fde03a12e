/*
 * Asks for the user's decision through an optional callback and throws the supplied exception
 * unless the callback sets accepted to true. With no callback it always throws.
 */
using System;
using CYDANO.Shared.Delegates.Callbacks;

namespace CYDANO.Business.Helpers
{
    public class UserActionHelper
    {
        public static void CheckUserAction(object sender, UserActionRequieredCallback userActionRequieredCallback, UserActionType userActionType, string[] arguments, Exception exception)
        {
            bool accepted = false;
            if (userActionRequieredCallback != null)
                userActionRequieredCallback(sender, userActionType, arguments, out accepted);

            if (!accepted)
                throw exception;
        }
    }
}
