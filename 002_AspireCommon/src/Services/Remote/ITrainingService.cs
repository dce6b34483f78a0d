/*
 * Remote training calls that cover lists, single items and metadata for events, learning plans and
 * courses. They also cover resources, event registration, learning plan steps, attendees and PDF
 * rendering.
 */
using Aspire.Common.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Aspire.Common.Services.Remote
{
    public interface ITrainingService
    {
        Task<List<TrainingItem>> GetEvents();
        Task<List<TrainingItem>> GetLearningPlans();
        Task<List<TrainingItem>> GetCourses();

        /// <summary>
        /// Single-item lookups return different shapes, with detail types for events and plans but
        /// a plain TrainingItem for courses.
        /// </summary>
        Task<EventDetails> GetEventWithID(int id);
        Task<LearningPlanDetails> GetLearningPlanWithID(int id);
        Task<TrainingItem> GetCourseWithID(int id);

        Task<TrainingMetadata> GetEventsMetadata();
        Task<TrainingMetadata> GetCoursesMetadata();
        Task<TrainingMetadata> GetLearningPlansMetadata();

        Task<List<AspireResource>> GetResources();
        Task<AspireResource> GetResourceByID(int id);
        Task<AspireResource> GetResourceByLocID(int id);

        Task<List<PickEvent>> GetEventsByTag(int tagID);
        /// <summary>
        /// Registration takes double ids, and unregistering uses a roster event id instead of the
        /// roster id.
        /// </summary>
        Task<string> RegisterForEventById(double eventId, double rosterId);
        Task<string> UnregisterForEventById(double eventId, double rosterEventId);

        Task<LPStepData> GetLPStepData(int stepID, int stepType);
        Task<AttendeeListReturn> GetEventAttendeesById(int eventId);
        Task<byte[]> GetPDFForString(string html, string filename);
    }
}
