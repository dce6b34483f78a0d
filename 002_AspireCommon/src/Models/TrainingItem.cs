/*
 * Turns courses, learning plans and events into one display model for training lists. Each item
 * gets a past-due flag and texts, a status caption and color, and a progress fraction, and keeps
 * its source object. The course and learning plan constructors set IsPastDue before the texts and
 * caption because those read it. The helpers parse date strings and format localized resources,
 * while the event constructor works from the end time and grading options. ConvertFromDictionary
 * rebuilds a source object from string pairs chosen by training_type and passes it to the matching
 * constructor.
 */
using Aspire.Common.Models;
using Aspire.Common.Resources.Localization;
using Aspire.Common.Services;
using Aspire.Common.Utilities;
using System;
using System.Collections.Generic;

namespace Aspire.Common.Models
{
    public class TrainingItem
    {
        public int ItemId { get; set; }
        public string ImageUrl { get; set; } = string.Empty;
        public string Title { get; set; } = string.Empty;
        public bool IsPastDue { get; set; }
        public string IsPastDueText { get; set; } = string.Empty;
        public string IsPastDueTextShort { get; set; } = string.Empty;
        /// <summary>
        /// True when the item is past due or either text is non-empty. For a course this includes
        /// the due-by note shown in the current month, and for an event the grading or attendance
        /// note.
        /// </summary>
        public bool ShouldShowDateAlert
        {
            get
            {
                return IsPastDue || !string.IsNullOrEmpty(this.IsPastDueText) || !string.IsNullOrEmpty(this.IsPastDueTextShort);
            }
        }
        public string CompletionStatusText { get; set; } = string.Empty;
        public Color CompletionStatusColor { get; set; } = Colors.Black;
        public double CompletionProgress { get; set; }
        public bool ShowProgress { get; set; }
        public TrainingType TrainingType { get; set; } = TrainingType.Course;
        /// <summary>
        /// Holds the source Course, LearningPlan or Event passed to a constructor, or an empty
        /// anonymous object after the parameterless constructor.
        /// </summary>
        public object OriginalType { get; set; } = new { };

        public TrainingItem()
        {
            this.ItemId = 0;
            this.ImageUrl = "";
            this.Title = "";
            this.IsPastDue = false;
            this.IsPastDueText = "";
            this.IsPastDueTextShort = "";
            this.CompletionStatusText = "";
            this.CompletionStatusColor = Colors.Black;
            this.CompletionProgress = 0.0;
            this.ShowProgress = false;
            this.TrainingType = TrainingType.Course;
            this.OriginalType = new { };
        }

        public TrainingItem(Course course)
        {
            // The cast makes the division fractional, e.g. 3 of 4 pages gives 0.75. With
            // TotalPages 0 the double division yields NaN or infinity instead of throwing.
            double courseCompletion = (double)course.TotalPagesVisted / course.TotalPages;
            // Strictly between 0 and 1, so untouched and finished courses both show no progress
            // bar.
            bool courseIsInProgress = courseCompletion > 0 && courseCompletion < 1;

            this.ItemId = course.pkMiniCourseID;
            this.ImageUrl = string.IsNullOrEmpty(course.strImageURL) ? "school_hat.png" : StringUtils.ValidateImageUrlString(course.strImageURL);
            this.Title = course.strMiniCourseName;
            // Past due needs an expiry in the past and incomplete pages, so 4 of 4 pages
            // (completion 1) is never past due.
            this.IsPastDue = this.IsDatePastDue(course.dtmExpired) && courseCompletion < 1;
            // When not past due, the long text falls back to the due-by note, which is only filled
            // when the expiry is in the current month and year.
            this.IsPastDueText = this.IsPastDue ? GetPastDueText(course.dtmExpired) : GetDueByText(course.dtmExpired);
            this.IsPastDueTextShort = this.IsPastDue ? GetPastDueTextShort(course.dtmExpired) : "";
            this.CompletionStatusText = GetCompletionStatusText(course.TotalPagesVisted, course.TotalPages, this.IsPastDue);
            this.CompletionStatusColor = GetCompletionStatusColor(course.TotalPagesVisted, course.TotalPages);
            this.CompletionProgress = courseCompletion;
            this.ShowProgress = courseIsInProgress && !this.IsPastDue;
            this.TrainingType = TrainingType.Course;
            this.OriginalType = course;
        }

        public TrainingItem(LearningPlan learningPlan)
        {
            // Truncates to two decimals, e.g. 2 of 3 steps gives 66.67, floored to 66, then 0.66.
            // It only reaches 1 when every step is done.
            double learningPlanCompletion = Math.Floor(((double)learningPlan.intTotalCompleted / learningPlan.intTotalSteps) * 100) / 100;
            bool learningPlanInProgress = learningPlanCompletion > 0 && learningPlanCompletion < 1;

            this.ItemId = learningPlan.pkPlanID;
            this.ImageUrl = string.IsNullOrEmpty(learningPlan.strLogo) ? "note_stack.png" : StringUtils.ValidateImageUrlString(learningPlan.strLogo);
            this.Title = learningPlan.strName;
            this.IsPastDue = this.IsDatePastDue(learningPlan.dtmcompleteBy) && learningPlanCompletion < 1;
            // Unlike a course, a plan that is not past due gets no due-by text.
            this.IsPastDueText = this.IsPastDue ? GetPastDueText(learningPlan.dtmcompleteBy) : "";
            this.IsPastDueTextShort = this.IsPastDue ? GetPastDueTextShort(learningPlan.dtmcompleteBy) : "";
            // The caption and color compare intTotalCompleted with intTotalAssigned, while the
            // progress fraction uses intTotalSteps, so they can disagree when those totals differ.
            this.CompletionStatusText = GetCompletionStatusText(learningPlan.intTotalCompleted, learningPlan.intTotalAssigned, this.IsPastDue);
            this.CompletionStatusColor = GetCompletionStatusColor(learningPlan.intTotalCompleted, learningPlan.intTotalAssigned);
            this.CompletionProgress = learningPlanCompletion;
            this.ShowProgress = learningPlanInProgress && !this.IsPastDue;
            this.TrainingType = TrainingType.LearningPlan;
            this.OriginalType = learningPlan;
        }

        public TrainingItem(Event trainingEvent)
        {
            this.ItemId = trainingEvent.pkeventID;
            this.ImageUrl = "calendar.png";
            this.Title = trainingEvent.strEventName;

            //Event only has Date due. No completion to keep track off.
            //if student hasn't attended class, then "student didn't attend"
            //if student did not take test, "Awaiting grade for training"
            this.IsPastDue = false;
            this.IsPastDueText = "";
            this.IsPastDueTextShort = "";
            this.CompletionStatusText = "";
            // The end time is converted with the event's own time zone ID. Its formatted form
            // (short month, day, 12-hour time and AM/PM) becomes the status caption.
            DateTime eventEnd = DateTimeUtils.ConvertDateToLocalTimeZone(trainingEvent.dtmEnd, trainingEvent.strTZID);
            string endingTime = eventEnd.ToString("MMM dd hh:mm tt");
            this.CompletionStatusText = endingTime;
            // CompletionProgress becomes 1 once local time passes the event end and is 0 before
            // it.
            bool trainingIsCompleted = DateTime.Compare(DateTime.Now, eventEnd) > 0;
            bool hasAttended = trainingEvent.bitAttended == 1;
            //SHOW A GREEN SYMBOL/LINE TO INDICATE WHEN COMPLETED
            this.IsPastDue = false;
            this.CompletionStatusColor = Colors.Green;
            this.CompletionProgress = trainingIsCompleted && !this.IsPastDue ? 1 : 0;
            // Manual or automatic grading shows the awaiting-grade note whether or not the student
            // attended. With no grading, the did-not-attend note appears only when bitAttended is
            // not 1. Any other value leaves both texts empty.
            if(trainingEvent.intGradingOptions == (int)EventGradingType.ManualGrading || trainingEvent.intGradingOptions == (int)EventGradingType.AutoGrading)
            {
                this.IsPastDueText = LanguageService.Instance["Awaiting grade for event or have not taken test."];
                this.IsPastDueTextShort = LanguageService.Instance["Awaiting grade for event or have not taken test."];
            }
            else if(trainingEvent.intGradingOptions == (int)EventGradingType.NoGrading && !hasAttended)
            {
                this.IsPastDueText = LanguageService.Instance["Did not attend event."];
                this.IsPastDueTextShort = LanguageService.Instance["Did not attend event."];
            }

            this.ShowProgress = false;
            this.TrainingType = TrainingType.Event;
            this.OriginalType = trainingEvent;
        }

        /// <summary>
        /// A null string counts as not past due. DateTime.Parse uses the current culture and throws
        /// on empty or unparsable text.
        /// </summary>
        private bool IsDatePastDue(string dateStr)
        {
            var dateNow = System.DateTime.Now;
            bool pastDue = false;

            if (dateStr != null)
            {
                var selectedDate = System.DateTime.Parse(dateStr);
                pastDue = System.DateTime.Compare(dateNow, selectedDate) > 0;
            }

            return pastDue;
        }

        /// <summary>
        /// Formats the date as month and day without leading zeros plus a two-digit year inside the
        /// PastDueSince resource. The short variant below does the same with Since.
        /// </summary>
        private string GetPastDueText(string pastDueStr)
        {
            string pastDueString = "";

            if (pastDueStr != null)
            {
                var pastDueDate = System.DateTime.Parse(pastDueStr);
                var pastDueDateStr = pastDueDate.ToString("M/d/yy");
                pastDueString = string.Format(Resources.Localization.AppResources.PastDueSince, pastDueDateStr);
            }

            return pastDueString;
        }

        private string GetPastDueTextShort(string pastDueStr)
        {
            string pastDueString = "";

            if (pastDueStr != null)
            {
                var pastDueDate = System.DateTime.Parse(pastDueStr);
                var pastDueDateStr = pastDueDate.ToString("M/d/yy");
                pastDueString = string.Format(Resources.Localization.AppResources.Since, pastDueDateStr);
            }

            return pastDueString;
        }

        /// <summary>
        /// Fills text only when the expiry falls in the current calendar month and year, before or
        /// after today. Other dates and null give an empty string.
        /// </summary>
        private string GetDueByText(string expiredDtm)
        {
            string dueBytString = "";

            if (expiredDtm != null)
            {
                var today = DateTime.Now;
                var expiredDate = System.DateTime.Parse(expiredDtm);
                bool yearMatch = today.Year == expiredDate.Year;
                bool monthMatch = today.Month == expiredDate.Month;

                if (yearMatch && monthMatch)
                {
                    var dueByDateStr = expiredDate.ToString("M/d/yy");
                    dueBytString = string.Format(Resources.Localization.AppResources.DueBy, dueByDateStr);
                }
            }

            return dueBytString;
        }

        /// <summary>
        /// Cases are checked in order. Past due wins, then zero completed gives get-started, then
        /// completed equal to total gives submitted. Otherwise a percent rounded away from zero is
        /// used, e.g. 2 of 3 gives 66.67, shown as 67% plus the continue caption.
        /// </summary>
        private string GetCompletionStatusText(int completed, int total, bool isPastDue)
        {
            string text;
            var calc = (double)completed / total;
            if (isPastDue)
                text = Resources.Localization.AppResources.PastDue.ToUpper();
            else if (completed == 0)
                text = Resources.Localization.AppResources.GetStarted.ToUpper();
            else if (completed == total)
                text = Resources.Localization.AppResources.AssignmentSubmitted.ToUpper();
            else
                text = $"{(int)Math.Round(calc * 100, MidpointRounding.AwayFromZero)}% {Resources.Localization.AppResources.Continue.ToUpper()}";

            return text;
        }

        /// <summary>
        /// The named app color is used only when the ratio is exactly 1. Any other ratio, including
        /// a zero total, gives green.
        /// </summary>
        private Color GetCompletionStatusColor(int completed, int total)
        {
            var calc = (double)completed / total;
            if (calc == 1)
                return ColorUtils.AppColor("CaldanexBlue");
            else
                return Colors.Green;
        }

        /// <summary>
        /// A missing key throws KeyNotFoundException, and a non-numeric number field throws from
        /// Int32.Parse. bitAllowWiki is true only for the exact string "true", while bitMobile uses
        /// bool.Parse, which ignores case and throws on other text. An unknown type returns a
        /// default item.
        /// </summary>
        public static TrainingItem ConvertFromDictionary(Dictionary<string, string> data)
        {
            var trainingItem = new TrainingItem();
            var type = data["training_type"];
            if (type == "course")
            {
                trainingItem = new TrainingItem(new Course
                {
                    pkMiniCourseID = Int32.Parse(data["pkMiniCourseID"]),
                    OwnedCourse = Int32.Parse(data["OwnedCourse"]),
                    intLAstPageVisited = Int32.Parse(data["intLAstPageVisited"]),
                    dtmExpired = data["dtmExpired"],
                    dtmValidated = data["dtmValidated"],
                    strMiniCourseName = data["strMiniCourseName"],
                    strImageURL = data["strImageURL"],
                    dtmstarted = data["dtmstarted"],
                    dtmcompleted = data["dtmcompleted"],
                    intAuthor = Int32.Parse(data["intAuthor"]),
                    bitAllowWiki = data["bitAllowWiki"] == "true" ? true : false,
                    intstatus = Int32.Parse(data["intstatus"]),
                    CommentPosted = Int32.Parse(data["CommentPosted"]),
                    MiniCoursePreReqNotCompleted = data["MiniCoursePreReqNotCompleted"],
                    TotalPages = Int32.Parse(data["TotalPages"]),
                    TotalPagesVisted = Int32.Parse(data["TotalPagesVisted"]),
                    strTagIDs = data["strTagIDs"],
                    strTagNames = data["strTagNames"],
                    hasContainer = Int32.Parse(data["hasContainer"]),
                    bitMobile = bool.Parse(data["bitMobile"])
                });
            }
            else if (type == "learning_plan")
            {
                trainingItem = new TrainingItem(new LearningPlan
                {
                    pkPlanID = Int32.Parse(data["pkPlanID"]),
                    strName = data["strName"],
                    fkCourseID = Int32.Parse(data["fkCourseID"]),
                    strDescription = data["strDescription"],
                    strLogo = data["strLogo"],
                    intTotalSteps = Int32.Parse(data["intTotalSteps"]),
                    intTotalAssigned = Int32.Parse(data["intTotalAssigned"]),
                    intTotalCompleted = Int32.Parse(data["intTotalCompleted"]),
                    dtmcompleteBy = data["dtmcompleteBy"],
                    intPosition = Int32.Parse(data["intPosition"]),
                    hasContainer = Int32.Parse(data["hasContainer"])
                });
            }
            else if (type == "event")
            {
                trainingItem = new TrainingItem(new Event
                {
                    pkeventID = Int32.Parse(data["pkeventID"]),
                    strEventName = data["strEventName"],
                    strLocation = data["strLocation"],
                    strOrganizerName = data["strOrganizerName"],
                    dtmStart = data["dtmStart"],
                    dtmEnd = data["dtmEnd"],
                    bitAttended = Int32.Parse(data["bitAttended"]),
                    intGrade = Int32.Parse(data["intGrade"]),
                    intGradingOptions = Int32.Parse(data["intGradingOptions"]),
                    StudentStatus = data["StudentStatus"],
                    fkRosterID = Int32.Parse(data["fkRosterID"]),
                    pkRosterEventID = Int32.Parse(data["pkRosterEventID"]),
                    strTZID = data["strTZID"],
                    TagIDs = data["TagIDs"],
                    TagTitles = data["TagTitles"],
                    strColor = data["strColor"]
                });
            }

            return trainingItem ?? new TrainingItem();
        }
    }
    /// <summary>
    /// Holds counts of past-due and in-progress items.
    /// </summary>
    public class TrainingMetadata
    {
        public int PastDueCount { get; set; }
        public int InProgressCount { get; set; }
    }
}
