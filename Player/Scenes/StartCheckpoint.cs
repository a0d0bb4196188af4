using System.Collections.Generic;
using UnityEngine;
using static Player.SceneBuilder;

namespace Player
{
    /// <summary>
    /// The checkpoint a new account comes to once the server has made it (ChallengeManager.OpenCheckpointOfType), in the
    /// large layout and the small one: the "do you use" panel (the sign-in service the app promotes, hidden when there is
    /// none, and "choose a password") and the password panel, whose password (typed twice) is sent to the server (its back
    /// closes the checkpoint, shown when it is not a new account's; the other back returns to "do you use").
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
                // Its show button shows both passwords as typed, or hides them again.
                var show = Button("ShowPasswordButton", layouts[1], challenges, "CheckpointShowPasswordToggled", true, Find("CyneRa.Legacy.UIButtonSelectable")).GetComponent<UIButton>();
                show.onClick[0].parameters[0].value = show;
                TrySet(show, "selectableButtonRoot", layouts[1]);
                var error = MakeUI("ErrorMessage", layouts[1], false);
                MakeUI("Label", error.transform).AddComponent<UILabel>();
                errors.Add(error);
                loading.Add(MakeUI("LoadingIndicator", layouts[1], false));
                Button("SubmitButton", layouts[1], challenges, "CheckpointPasswordSubmit");
                // Its back, which closes the checkpoint, is shown when it opens for an account already made (ChallengeManager.cs:3391).
                backs.Add(Button("BackButton", layouts[1], challenges, "BackFromEnterPasswordPressed", false));
                Button("BackToDoYouUseButton", layouts[1], challenges, "BackToDoYouUse");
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
            Panels(challenges, root.transform, doYouUse.transform, password.transform);
        }

        /// <summary>
        /// The checkpoint's other panels and buttons, in each layout: on the "do you use" panel the sign-in services to link the
        /// account to (each refused here: no such service on this machine), its more-options button, whose panel lists the login's
        /// other services (the server names them; each refused too) below its first place, with its close button, and its prompt,
        /// which shows after a moment; on the password panel the skip button, which leads to the no-password panel (confirm, or
        /// back to the password); the class code panel (its code, sent with Return or the submit button, the QR
        /// button, skip and back) and its spinner beside it (with the QR scan's back); and the real name panel that a class's
        /// code leads to (the student's name and grade, submit and
        /// back).
        /// </summary>
        static void Panels(Component challenges, Transform root, Transform doYouUse, Transform password)
        {
            var noPassword = MakeUI("NoPasswordPanel", root, false);
            Button("ConfirmButton", noPassword.transform, challenges, "ConfirmSkipPassword");
            Button("BackButton", noPassword.transform, challenges, "BackToAddPassword");
            TrySet(challenges, "checkpointNoPassword", noPassword);
            var classCode = MakeUI("ClassCodePanel", root, false);
            var realName = MakeUI("RealNamePanel", root, false);
            TrySet(challenges, "checkpointClassCode", classCode);
            TrySet(challenges, "checkpointRealNamePanel", realName);
            var links = new List<GameObject>(); var prompts = new List<Component>(); var moreOptions = new List<GameObject>();
            var codeHeaders = new List<UILabel>(); var codeSubHeaders = new List<UILabel>(); var codes = new List<UIInput>(); var codeLoading = new List<GameObject>(); var skips = new List<GameObject>();
            var nameHeaders = new List<UILabel>(); var nameSubHeaders = new List<UILabel>(); var names = new List<UIInput>(); var grades = new List<Component>(); var gradeLabels = new List<UILabel>();
            var nameBorders = new List<UISprite>(); var gradeBorders = new List<UISprite>(); var nameLoading = new List<GameObject>();
            foreach (var small in new[] { false, true })
            {
                var layouts = new[] { doYouUse, password, classCode.transform, realName.transform };
                if (small) for (int i = 0; i < layouts.Length; i++) layouts[i] = layouts[i].Find("Small") ?? MakeUI("Small", layouts[i], false).transform;
                foreach (var (button, method) in new[] { ("LinkToGoogleButton", "LinkToGooglePressed"), ("LinkToAppleButton", "LinkToApplePressed"), ("LinkToCleverButton", "LinkToCleverPressed"), ("LinkToMicrosoftButton", "LinkToMicrosoftPressed") })
                    links.Add(Button(button, layouts[0], challenges, method));
                Button("MoreOptionsButton", layouts[0], challenges, "MoreOptionsButtonPressed");
                var more = MakeUI("MoreOptionsPanel", layouts[0], false);
                MakeUI("FirstButton", more.transform);
                Button("CloseButton", more.transform, challenges, "CloseMoreOptionsButtonPressed");
                moreOptions.Add(more);
                var prompt = Add(MakeUI("Prompt", layouts[0]), "CyneRa.Legacy.PromptAfterTime");
                TrySet(prompt, "prompt", MakeUI("PromptBubble", prompt.transform, false));
                TrySet(prompt, "anim", prompt.gameObject.AddComponent<Animator>());
                TrySet(prompt, "animPlayName", "Show"); TrySet(prompt, "animIdleName", "Idle");
                prompts.Add(prompt);
                Button("SkipPasswordButton", layouts[1], challenges, "SkipPasswordPressed");

                codeHeaders.Add(MakeUI("HeaderLabel", layouts[2]).AddComponent<UILabel>());
                codeSubHeaders.Add(MakeUI("SubHeaderLabel", layouts[2]).AddComponent<UILabel>());
                codes.Add(MakeInput("ClassCodeInput", layouts[2], challenges, null, "CheckpointSubmitClassCode"));
                // Its spinner is beside it: the QR scan shows it in the panel's place, with the scan's back (ChallengeManager.cs:3657-3658).
                codeLoading.Add(MakeUI(small ? "LoadingPanelSmall" : "LoadingPanel", root, false));
                Button("BackButton", codeLoading[codeLoading.Count - 1].transform, challenges, "BackFromQrButtonPressed");
                Button("SubmitButton", layouts[2], challenges, "CheckpointSubmitClassCode");
                Button("QRButton", layouts[2], challenges, "CheckpointQrCodePressed");
                skips.Add(Button("SkipButton", layouts[2], challenges, "DontHaveProductKeyPressed"));
                Button("BackButton", layouts[2], challenges, "BackFromEnterClassCodePressed");

                nameHeaders.Add(MakeUI("HeaderLabel", layouts[3]).AddComponent<UILabel>());
                nameSubHeaders.Add(MakeUI("SubHeaderLabel", layouts[3]).AddComponent<UILabel>());
                var name = MakeInput("RealNameInput", layouts[3], null, null, null);
                Add(name.gameObject, "CyneRa.Legacy.SL_NGUIInput");
                names.Add(name);
                nameBorders.Add(MakeUI("Border", name.transform).AddComponent<UISprite>());
                var grade = MakeUI("GradeList", layouts[3]).AddComponent(Find("CyneRa.Legacy.UIPopupListEx"));
                ((List<string>)Get(grade, "items")).AddRange(new[] { "Grade", "Year 5", "Year 6", "Year 7", "Year 8", "Year 9" });
                TrySet(grade, "defaultItem", "Grade");
                grades.Add(grade);
                gradeBorders.Add(MakeUI("Border", grade.transform).AddComponent<UISprite>());
                gradeLabels.Add(MakeUI("WhatGradeLabel", layouts[3]).AddComponent<UILabel>());
                nameLoading.Add(MakeUI("LoadingIndicator", layouts[3], false));
                Button("SubmitButton", layouts[3], challenges, "SubmitRealName");
                Button("BackButton", layouts[3], challenges, "BackFromRealName");
            }
            TrySet(challenges, "linkWithButtons", links);
            TrySet(challenges, "moreOptionsPanel", moreOptions);
            TrySet(challenges, "checkpointDoYouUsePrompt", prompts);
            TrySet(challenges, "checkpointClassCodeHeaderLabel", codeHeaders);
            TrySet(challenges, "checkpointClassCodeSubHeaderLabel", codeSubHeaders);
            TrySet(challenges, "checkpointClassCodeInput", codes);
            TrySet(challenges, "checkpointClassCodeLoadingPanel", codeLoading);
            TrySet(challenges, "checkpointClassCodeSkipButton", skips);
            TrySet(challenges, "checkpointRealNameHeader", nameHeaders);
            TrySet(challenges, "checkpointRealNameSubHeader", nameSubHeaders);
            TrySet(challenges, "checkpointRealNameInput", names);
            TrySet(challenges, "checkpointRealNameGradePopup", grades);
            TrySet(challenges, "checkpointRealNameWhatGradeLabel", gradeLabels);
            TrySet(challenges, "checkpointRealNameInputBorder", nameBorders);
            TrySet(challenges, "checkpointRealNameGradeBorder", gradeBorders);
            TrySet(challenges, "checkpointRealNameLoadingIndicator", nameLoading);
        }
    }
}
