/*
 * Fetches training data from the server through MobileRequest: events, courses, learning plans,
 * metadata, resources, attendee lists, step data and generated PDFs. It also posts registration
 * changes for events. Apart from the PDF call, each lookup turns a null reply into an empty list,
 * a default-constructed object or an empty string, so callers get a value rather than null. The
 * event, course and plan lists wrap each record in a TrainingItem. Several endpoints return a list
 * where one item is wanted, and the code takes the first element or a default.
 */
using Aspire.Common.Models;

namespace Aspire.Common.Services.Remote
{
    public class TrainingService : ITrainingService
    {


        public async Task<List<TrainingItem>> GetEvents()
        {
            var parameters = new Dictionary<string, string>();

            // A null reply becomes an empty list here, so an empty or missing reply gives an empty
            // TrainingItem list.
            var eventList = await MobileRequest.GetRequest<List<Models.Event>>("api/mytraining/geteventsbyrosterid", parameters, true) ?? new List<Models.Event>();

            var trainingItems = new List<TrainingItem>();

            if (eventList != null && eventList.Count > 0)
            {
                foreach (var ev in eventList)
                {
                    // TrainingItem has a constructor for each source type, so events, courses and
                    // plans come back in one shared shape.
                    trainingItems.Add(new TrainingItem(ev));
                }
            }

            return trainingItems;
        }

        public async Task<List<TrainingItem>> GetCourses()
        {
            var parameters = new Dictionary<string, string>();

            // Same pattern as GetEvents, using the courses endpoint and Course records.
            var courseList = await MobileRequest.GetRequest<List<Course>>("api/mytraining/courses", parameters, true) ?? new List<Course>();

            var trainingItems = new List<TrainingItem>();

            if (courseList != null && courseList.Count > 0)
            {
                foreach (var crs in courseList)
                {
                    trainingItems.Add(new TrainingItem(crs));
                }
            }

            return trainingItems;
        }

        public async Task<List<TrainingItem>> GetLearningPlans()
        {
            var parameters = new Dictionary<string, string>();

            // Same pattern again, for learning plans.
            var lpList = await MobileRequest.GetRequest<List<LearningPlan>>("api/mytraining/getmylearningplans", parameters, true) ?? new List<LearningPlan>();

            var trainingItems = new List<TrainingItem>();

            if (lpList != null && lpList.Count > 0)
            {
                foreach (var lp in lpList)
                {
                    trainingItems.Add(new TrainingItem(lp));
                }
            }

            return trainingItems;
        }

        /// <summary>
        /// The id is sent as the string value of parameter id. A missing event gives an empty
        /// EventDetails rather than null, so callers must look at its contents to tell.
        /// </summary>
        public async Task<EventDetails> GetEventWithID(int id)
        {
            var parameters = new Dictionary<string, string>()
    {
        { "id", $"{id}" },
    };

            var eventDetail = await MobileRequest.GetRequest<EventDetails>("api/mytraining/event", parameters, true);

            if (eventDetail == null)
            {
                eventDetail = new EventDetails();
            }

            return eventDetail;
        }

        public async Task<LearningPlanDetails> GetLearningPlanWithID(int id)
        {
            var parameters = new Dictionary<string, string>()
    {
        { "id", $"{id}" },
    };

            var learningPlanDetail = await MobileRequest.GetRequest<LearningPlanDetails>("api/mytraining/learningplan", parameters, true);

            if (learningPlanDetail == null)
            {
                learningPlanDetail = new LearningPlanDetails();
            }

            return learningPlanDetail;
        }


        /// <summary>
        /// The three metadata getters differ only in the type string they pass to
        /// FetchMetadataForType.
        /// </summary>
        public async Task<TrainingMetadata> GetEventsMetadata()
        {
            return await FetchMetadataForType("event");
        }

        public async Task<TrainingMetadata> GetCoursesMetadata()
        {
            return await FetchMetadataForType("course");
        }

        public async Task<TrainingMetadata> GetLearningPlansMetadata()
        {
            return await FetchMetadataForType("learningplan");
        }


        /// <summary>
        /// The endpoint returns a list, and only its first entry is used. A null or empty list
        /// gives a default TrainingMetadata.
        /// </summary>
        private async Task<TrainingMetadata> FetchMetadataForType(string type)
        {
            var parameters = new Dictionary<string, string>()
    {
        { "type", type },
    };

            // Fetch data using MobileRequest
            var metadataList = await MobileRequest.GetRequest<List<TrainingMetadata>>("api/mytraining/metadata", parameters, true);

            // Handle null or empty responses here
            TrainingMetadata metadata = new TrainingMetadata();
            if (metadataList != null && metadataList.Count > 0)
            {
                metadata = metadataList.First();
            }

            // Return the metadata object
            return metadata;
        }


        public async Task<List<AspireResource>> GetResources()
        {
            var parameters = new Dictionary<string, string>();

            var resourceList = await MobileRequest.GetRequest<List<AspireResource>>("api/mytraining/resources", parameters, true);

            if (resourceList == null)
            {
                resourceList = new List<AspireResource>();
            }

            return resourceList;
        }

        /// <summary>
        /// The course endpoint also answers with a list, and only its first course is wrapped. A
        /// null or empty reply gives a TrainingItem built by its parameterless constructor.
        /// </summary>
        public async Task<TrainingItem> GetCourseWithID(int id)
        {
            var parameters = new Dictionary<string, string>()
    {
        { "id", $"{id}" },
    };

            var courseItemReturn = await MobileRequest.GetRequest<List<Course>>("api/mytraining/course", parameters, true);

            // Handle null or empty responses here
            TrainingItem item = new TrainingItem();

            if (courseItemReturn != null && courseItemReturn.Count > 0)
            {
                item =  new TrainingItem(courseItemReturn.First());
            }

            return item;
        }


        /// <summary>
        /// The tag id goes in the tag parameter; a null reply gives an empty list.
        /// </summary>
        public async Task<List<PickEvent>> GetEventsByTag(int tagID)
        {
            var parameters = new Dictionary<string, string>()
    {
        { "tag", $"{tagID}" },
    };

            var pickEventItems = await MobileRequest.GetRequest<List<PickEvent>>("api/mytraining/eventsbytag", parameters, true);

            if(pickEventItems == null)
            {
                pickEventItems = new List<PickEvent>();
            }

            return pickEventItems;
        }

        /// <summary>
        /// Example: RegisterForEventById(12, 345) posts eventId 12, the fixed note and one roster
        /// entry whose Index is 345. The reply object is converted to a string, or to an empty
        /// string when it is null.
        /// </summary>
        public async Task<string> RegisterForEventById(double eventId, double rosterId)
        {
            var apiUrl = "api/adminevents/AddEventAttendee";

            var parameters = new { eventId = eventId, note = "self-registration", rosterIds = new List<object>() { new { Index = rosterId } } };

            var returnString = await MobileRequest.PostRequest<object>(apiUrl, parameters, true);

            return returnString?.ToString() ?? "";
        }

        /// <summary>
        /// Removal goes through MobileRequest.Delete with a different body: the event id as
        /// attendanceEventId and the roster event id as the Id of the single deleteIds entry.
        /// </summary>
        public async Task<string> UnregisterForEventById(double eventId, double rosterEventId)
        {
            var apiUrl = "api/adminevents/RemoveEventAttendee";

            var parameters = new { attendanceEventId = eventId, deleteIds = new List<object>() { new {Id = rosterEventId } } };

            var returnString = await MobileRequest.Delete<object>(apiUrl, parameters, true);

            return returnString?.ToString() ?? "";
        }

        /// <summary>
        /// Both ids are sent as strings. Of the returned list only the first entry is used, and an
        /// empty or null list gives a default LPStepData.
        /// </summary>
        public async Task<LPStepData> GetLPStepData(int stepID, int stepType)
        {
            var parameters = new Dictionary<string, string>()
    {
        { "stepID", $"{stepID}" },
        { "stepType", $"{stepType}" },
    };

            var stepDatas = await MobileRequest.GetRequest<List<LPStepData>>("api/mytraining/lpStepData", parameters, true);

            if (stepDatas == null)
            {
                stepDatas = new List<LPStepData>();
            }

            return stepDatas.Count == 0 ? new LPStepData() : stepDatas.First();
        }

        /// <summary>
        /// A missing resource gives an empty AspireResource rather than null.
        /// </summary>
        public async Task<AspireResource> GetResourceByID(int id)
        {
            var parameters = new Dictionary<string, string>()
    {
        { "Id", $"{id}" },
    };

            var item = await MobileRequest.GetRequest<AspireResource>("api/mytraining/resource", parameters, true);

            if (item == null)
            {
                item = new AspireResource();
            }

            return item;
        }

        /// <summary>
        /// Sends the same Id parameter as GetResourceByID; only the endpoint differs.
        /// </summary>
        public async Task<AspireResource> GetResourceByLocID(int id)
        {
            var parameters = new Dictionary<string, string>()
    {
        { "Id", $"{id}" },
    };

            var item = await MobileRequest.GetRequest<AspireResource>("api/mytraining/resourceByLoc", parameters, true);

            if (item == null)
            {
                item = new AspireResource();
            }

            return item;
        }

        /// <summary>
        /// A null reply gives an empty AttendeeListReturn.
        /// </summary>
        public async Task<AttendeeListReturn> GetEventAttendeesById(int eventId)
        {
            var parameters = new Dictionary<string, string>()
    {
        { "eventId", $"{eventId}" },
    };

            var returnObject = await MobileRequest.GetRequest<AttendeeListReturn>("api/adminevents/GetEventAttendeesById", parameters, true);

            if (returnObject == null)
            {
                returnObject = new AttendeeListReturn();
            }

            return returnObject;
        }

        /// <summary>
        /// The HTML and filename are posted as one anonymous object, and the bytes come back
        /// exactly as FileViaPost returns them.
        /// </summary>
        public async Task<byte[]> GetPDFForString(string html, string filename)
        {
            var parameters = new { html = html, filename = filename };

            return await MobileRequest.FileViaPost("api/Common/GeneratePDF", parameters, true);
        }


    }
}
