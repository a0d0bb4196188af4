/*
 * Plain data holders for a competition and the current user's submission to it, made of public
 * fields with no behavior.
 */
using System;

namespace CyneRa.Legacy
{
    public class CompetitionDetails
    {
        public int id;
        public EnuDesignType module;
        public string title, description, banner_url;
        public DateTime end_time;
        public string subject, subjectExt, prize, termsAndConditions, email_title, language, videoUrl, termsUrl;
        public CompetitionSubmission userSubmission;
    }

    public class CompetitionSubmission
    {
        public int id;
        public string design_id, submission_description;
    }
}
