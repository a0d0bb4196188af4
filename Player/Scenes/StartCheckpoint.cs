using System.Collections.Generic;
using UnityEngine;
using static Player.SceneBuilder;

namespace Player
{
    /// <summary>
    /// The checkpoint a new account comes to once the server has made it (ChallengeManager.OpenCheckpointOfType), in the
    /// large layout and the small one: the "do you use" panel (the sign-in service the app promotes, hidden when there is
    /// none, and "choose a password") and the password panel, whose password (typed twice) is sent to the server.
    /// </summary>
    public static class StartCheckpoint
    {
        public static void Build(Component challenges)
        {
            if (challenges == null) return;
            var root = MakeUI("Checkpoint", challenges.transform, false);
            var doYouUse = MakeUI("DoYouUsePanel", root.transform, false);
            var password = MakeUI("PasswordPanel", root.transform, false);
            TrySet(challenges, "checkpointRoot", root);
            TrySet(challenges, "checkpointDoYouUse", doYouUse);
            TrySet(challenges, "checkpointPassword", password);
            var labels = new List<UILabel>(); var promos = new List<Component>(); var doYouUseLoading = new List<GameObject>(); var headers = new List<UILabel>(); var subHeaders = new List<UILabel>();
            var inputs = new List<UIInput>(); var inputs2 = new List<UIInput>(); var errors = new List<GameObject>(); var loading = new List<GameObject>(); var backs = new List<GameObject>();
            foreach (var small in new[] { false, true })
            {
                var layouts = new[] { doYouUse.transform, password.transform };
                if (small) for (int i = 0; i < layouts.Length; i++) layouts[i] = MakeUI("Small", layouts[i], false).transform;
                labels.Add(MakeUI("HeaderLabel", layouts[0]).AddComponent<UILabel>());
                var promo = Add(MakeUI("PromoSSOButton", layouts[0]), "CyneRa.Common.Util.OAuthButtonTemplate");
                SceneReferences.Fill(promo, 0);
                promos.Add(promo);
                doYouUseLoading.Add(MakeUI("LoadingIndicator", layouts[0], false));
                Button("ChoosePasswordButton", layouts[0], challenges, "ChoosePasswordButtonPressed");

                headers.Add(MakeUI("HeaderLabel", layouts[1]).AddComponent<UILabel>());
                subHeaders.Add(MakeUI("SubHeaderLabel", layouts[1]).AddComponent<UILabel>());
                foreach (var (name, list) in new[] { ("PasswordInput", inputs), ("PasswordInput2", inputs2) })
                {
                    var input = MakeInput(name, layouts[1], challenges, "CheckpointPasswordInputChanged", null);
                    input.inputType = UIInput.InputType.Password;
                    list.Add(input);
                }
                var error = MakeUI("ErrorMessage", layouts[1], false);
                MakeUI("Label", error.transform).AddComponent<UILabel>();
                errors.Add(error);
                loading.Add(MakeUI("LoadingIndicator", layouts[1], false));
                Button("SubmitButton", layouts[1], challenges, "CheckpointPasswordSubmit");
                backs.Add(Button("BackButton", layouts[1], challenges, "BackFromEnterPasswordPressed"));
            }
            TrySet(challenges, "checkpointDoYouUseLabel", labels);
            TrySet(challenges, "_promoSSOButton", promos);
            TrySet(challenges, "checkpointDoYouUseLoading", doYouUseLoading);
            TrySet(challenges, "checkpointPasswordHeader", headers);
            TrySet(challenges, "checkpointPasswordSubHeader", subHeaders);
            TrySet(challenges, "checkpointPasswordInput", inputs);
            TrySet(challenges, "checkpointPasswordInput2", inputs2);
            TrySet(challenges, "checkpointPasswordErrorMsg", errors);
            TrySet(challenges, "checkpointPasswordLoading", loading);
            TrySet(challenges, "checkpointPasswordBackButton", backs);
        }
    }
}
