/*
 * Routes social and planet-design query events to four query-handler components held in serialized
 * fields. OnExternalEventListener matches the event name and passes eventData to one HandleRequest
 * method. That method unpacks it as a fixed value tuple and hands the items, in order, to a single
 * handler call. The tuple shape is the contract with senders: as on a nullable value tuple
 * succeeds only when the boxed value has exactly those element types in that order, so a mismatch
 * is logged as an error and the request is dropped. No state is kept between events.
 */
using CyneRa.Common.SocialEvents;
using CyneRa.Legacy;
using UnityEngine;

namespace CyneRa.PlanetCollabScene
{
    public class PlanetCollabSocialHandler : PlanetCollabEventBehaviour
    {
        #region Components
        
        [Header("Components")]
        [SerializeField] private Rails_QueryHandler _railsQueryHandler;
        /// <summary>
        /// Receives only the two comment requests.
        /// </summary>
        [SerializeField] private PHP_QueryHandler _phpQueryHandler;
        /// <summary>
        /// Receives the cover-picture, user-picture and mesh-texture requests.
        /// </summary>
        [SerializeField] private PHP_TextureQueryHandler _textureQueryHandler;
        /// <summary>
        /// Receives only the mesh-file request.
        /// </summary>
        [SerializeField] private FileQueryHandler _fileQueryHandler;
        
        #endregion

        #region External Event Management

        /// <summary>
        /// The base listener runs first for every event; names that match no case, null included,
        /// fall through the switch and do nothing here.
        /// </summary>
        protected override void OnExternalEventListener(string eventName, object eventData)
        {
            base.OnExternalEventListener(eventName, eventData);

            switch (eventName)
            {
                case "SocialQueryEvent_Request_GetCoverPicture":
                    HandleRequest_GetCoverPicture(eventName, eventData);
                    break;
                
                case "SocialQueryEvent_Request_GetUserPicture":
                    HandleRequest_GetUserPicture(eventName, eventData);
                    break;
                
                case "SocialQueryEvent_Request_GetComments":
                    HandleRequest_GetComments(eventName, eventData);
                    break;
                
                case "SocialQueryEvent_Request_AddComment":
                    HandleRequest_AddComment(eventName, eventData);
                    break;
                
                case "SocialQueryEvent_Request_LoadMeshTextureWWW":
                    HandleRequest_LoadMeshTextureWWW(eventName, eventData);
                    break;
                
                case "SocialQueryEvent_Request_GetFile":
                    HandleRequest_GetMeshFile(eventName, eventData);
                    break;
                
                case "PlanetCollab_Request_GetPlanetSummaryInfo":
                    HandleRequest_GetPlanetSummaryInfo(eventName, eventData);
                    break;
                
                case "PlanetCollab_Request_GetPlanetDesigns":
                    HandleRequest_GetPlanetDesigns(eventName, eventData);
                    break;
                
                case "PlanetCollab_Request_AddOrUpdatePlanetDesign":
                    HandleRequest_AddOrUpdatePlanetDesign(eventName, eventData);
                    break;
                
                case "PlanetCollab_Request_DeletePlanetDesign":
                    HandleRequest_DeletePlanetDesign(eventName, eventData);
                    break;
                
                case "PlanetCollab_Request_GetDesignReactions":
                    HandleRequest_GetPlanetDesignReactions(eventName, eventData);
                    break;
                
                case "PlanetCollab_Request_UpdateDesignReactions":
                    HandleRequest_UpdatePlanetDesignReactions(eventName, eventData);
                    break;
                
                case "PlanetCollab_Request_GetPlanetAllowDesign":
                    HandleRequest_GetAllowDesign(eventName, eventData);
                    break;
            }
        }
        
        #endregion
        
        #region External Event Handling
        
        private void HandleRequest_GetCoverPicture(string eventName, object eventData)
        {
            // Matching is exact: a (string, DesignInfo, GameObject, bool, bool) payload passes,
            // but the same values boxed in another tuple type, or a null payload, give null here
            // and only produce the error log.
            var nullableTuple = eventData as
                (string, DesignInfo, GameObject, bool, bool)?;
            if (!nullableTuple.HasValue)
            {
                Debug.LogError($"[PlanetCollabSocialHandler]: invalid inputs for event {eventName}");
                return;
            }

            var tuple = nullableTuple.Value;
            _textureQueryHandler.GetCoverPicture(tuple.Item1, tuple.Item2, tuple.Item3, tuple.Item4, tuple.Item5);
        }

        private void HandleRequest_GetUserPicture(string eventName, object eventData)
        {
            // This is also five items, but the last one is a string, not a bool as in the
            // cover-picture request, so a payload built for one request fails the other's check.
            var nullableTuple = eventData as
                (string, string, GameObject, bool, string)?;
            if (!nullableTuple.HasValue)
            {
                Debug.LogError($"[PlanetCollabSocialHandler]: invalid inputs for event {eventName}" );
                return;
            }

            var tuple = nullableTuple.Value;
            _textureQueryHandler.GetUserPicture(tuple.Item1, tuple.Item2, tuple.Item3, tuple.Item4, tuple.Item5);
        }

        private void HandleRequest_LoadMeshTextureWWW(string eventName, object eventData)
        {
            // A four-item payload, three strings and then the GameObject, goes to the texture
            // handler's LoadMeshTextureWWW.
            var nullableTuple = eventData as
                (string, string, string, GameObject)?;
            if (!nullableTuple.HasValue)
            {
                Debug.LogError($"[PlanetCollabSocialHandler]: invalid inputs for event {eventName}");
                return;
            }

            var tuple = nullableTuple.Value;
            _textureQueryHandler.LoadMeshTextureWWW(tuple.Item1, tuple.Item2, tuple.Item3, tuple.Item4);
        }

        private void HandleRequest_GetComments(string eventName, object eventData)
        {
            // The int slots are strict: a sender that boxes (string, string, long, string, int)
            // fails this match, even though the value would fit in an int.
            var nullableTuple = eventData as
                (string, string, int, string, int)?;
            if (!nullableTuple.HasValue)
            {
                Debug.LogError($"[PlanetCollabSocialHandler]: invalid inputs for event {eventName}");
                return;
            }

            var tuple = nullableTuple.Value;
            _phpQueryHandler.GetComments(tuple.Item1, tuple.Item2, tuple.Item3, tuple.Item4, tuple.Item5);
        }

        private void HandleRequest_AddComment(string eventName, object eventData)
        {
            // The senders give the image dimensions as one (width, height) pair.
            var nullableTuple = eventData as
                (string, string, string, string, int, int, string, (int, int))?;
            if (!nullableTuple.HasValue)
            {
                Debug.LogError($"[PlanetCollabSocialHandler]: invalid inputs for event {eventName}");
                return;
            }

            var tuple = nullableTuple.Value;
            // The nested pair becomes the last two arguments, so a payload ending in (640, 480)
            // calls AddComment with 640 and then 480.
            _phpQueryHandler.AddComment(tuple.Item1, tuple.Item2, tuple.Item3, tuple.Item4, tuple.Item5, 
                tuple.Item6, tuple.Item7, tuple.Item8.Item1, tuple.Item8.Item2);
        }

        private void HandleRequest_GetMeshFile(string eventName, object eventData)
        {
            // The event name SocialQueryEvent_Request_GetFile maps to this mesh-file request, and
            // the three strings are passed on as they are.
            var nullableTuple = eventData as
                (string, string, string)?;
            if (!nullableTuple.HasValue)
            {
                Debug.LogError($"[PlanetCollabSocialHandler]: invalid inputs for event {eventName}" );
                return;
            }

            var tuple = nullableTuple.Value;
            _fileQueryHandler.RequestToGetMeshFile(tuple.Item1, tuple.Item2, tuple.Item3);
        }

        private void HandleRequest_GetPlanetSummaryInfo(string eventName, object eventData)
        {
            // The designs and allow-design requests share this (string, string) shape, so a
            // payload built for one passes the others' check; only the event name tells them
            // apart.
            var nullableTuple = eventData as
                (string, string)?;
            if (!nullableTuple.HasValue)
            {
                Debug.LogError($"[PlanetCollabSocialHandler]: invalid inputs for event {eventName}");
                return;
            }

            var tuple = nullableTuple.Value;
            _railsQueryHandler.GetPlanetSummaryInfo(tuple.Item1, tuple.Item2);
        }

        private void HandleRequest_GetPlanetDesigns(string eventName, object eventData)
        {
            var nullableTuple = eventData as
                (string, string)?;
            if (!nullableTuple.HasValue)
            {
                Debug.LogError($"[PlanetCollabSocialHandler]: invalid inputs for event {eventName}");
                return;
            }

            var tuple = nullableTuple.Value;
            _railsQueryHandler.GetPlanetDesigns(tuple.Item1, tuple.Item2);
        }

        private void HandleRequest_AddOrUpdatePlanetDesign(string eventName, object eventData)
        {
            // The last three items come in Vector3, Quaternion, Vector3 order, the same order as
            // TryParseTransform's outputs in PlanetCollabSocialReplyHelper.
            var nullableTuple = eventData as
                (string, int, int, string, Vector3, Quaternion, Vector3)?;
            if (!nullableTuple.HasValue)
            {
                Debug.LogError($"[PlanetCollabSocialHandler]: invalid inputs for event {eventName}");
                return;
            }

            var tuple = nullableTuple.Value;
            _railsQueryHandler.AddOrUpdatePlanetDesign(tuple.Item1, tuple.Item2, tuple.Item3, tuple.Item4, 
                tuple.Item5, tuple.Item6, tuple.Item7);
        }

        private void HandleRequest_DeletePlanetDesign(string eventName, object eventData)
        {
            // Delete takes the first four items of the add-or-update shape, (string, int, int,
            // string), without the transform values.
            var nullableTuple = eventData as
                (string, int, int, string)?;
            if (!nullableTuple.HasValue)
            {
                Debug.LogError($"[PlanetCollabSocialHandler]: invalid inputs for event {eventName}");
                return;
            }

            var tuple = nullableTuple.Value;
            _railsQueryHandler.DeletePlanetDesign(tuple.Item1, tuple.Item2, tuple.Item3, tuple.Item4);
        }

        private void HandleRequest_GetPlanetDesignReactions(string eventName, object eventData)
        {
            // The int item must be boxed as an int; other numeric types fail the match and are not
            // converted.
            var nullableTuple = eventData as
                (string, int)?;
            if (!nullableTuple.HasValue)
            {
                Debug.LogError($"[PlanetCollabSocialHandler]: invalid inputs for event {eventName}");
                return;
            }

            var tuple = nullableTuple.Value;
            _railsQueryHandler.GetPlanetDesignReactions(tuple.Item1, tuple.Item2);
        }

        private void HandleRequest_UpdatePlanetDesignReactions(string eventName, object eventData)
        {
            // This has the same leading (string, int) pair as the reactions query, plus a trailing
            // string passed as the third argument.
            var nullableTuple = eventData as
                (string, int, string)?;
            if (!nullableTuple.HasValue)
            {
                Debug.LogError($"[PlanetCollabSocialHandler]: invalid inputs for event {eventName}");
                return;
            }

            var tuple = nullableTuple.Value;
            _railsQueryHandler.UpdatePlanetDesignReactions(tuple.Item1, tuple.Item2, tuple.Item3);
        }

        private void HandleRequest_GetAllowDesign(string eventName, object eventData)
        {
            // The two strings go, in order, to the rails handler's GetPlanetAllowDesign.
            var nullableTuple = eventData as
                (string, string)?;
            if (!nullableTuple.HasValue)
            {
                Debug.LogError($"[PlanetCollabSocialHandler]: invalid inputs for event {eventName}");
                return;
            }

            var tuple = nullableTuple.Value;
            _railsQueryHandler.GetPlanetAllowDesign(tuple.Item1, tuple.Item2);
        }
        #endregion
    }
}
