/*
 * Builds and runs a star map of planets around mapCenter. Focus pauses the avatar and generates
 * the map: one planet from the stored data at the centre, one per resolvable uid on the inner
 * ring, and the user's design on the outer ring. Each planet gets a StarmapPlanet once generated,
 * which makes it orbit, spin and respond to clicks. A click calls SelectPlanet, which hides the
 * other planets and moves the chosen one to selectedPlanetParent; DeselectPlanet reverses that,
 * and GoToPlanet or BackFromStarmap tear the map down.
 */
using System.Collections.Generic;
using DataModel;
using DG.Tweening;
using Shapes;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace CyneRa.Legacy.OldPlanet
{
    public class Starmap : MonoBehaviour
    {
        /// <summary>
        /// Chooses the ring radius and the orbit and spin speeds when a design planet is placed.
        /// </summary>
        private enum PlanetOrbit
        {
            Center = 0,
            Inner = 1,
            Outer = 2
        }

        public Transform mapCenter;
        public ParticleSystem activeParticle;
        public float planetScale;
        public Disc innerRing;
        public Disc outerRing;
        public Disc youAreHereRing;
        public Canvas selectedPlanetCanvas;
        public GameObject selectedPlanetUI;
        public Transform selectedPlanetParent;
        public TextMeshProUGUI selectedPlanetTitleText;
        public float selectPlanetTweenDuration = 0.33f;
        /// <summary>
        /// Set to the planet whose design uid matches the generated planet; Update keeps
        /// youAreHereRing on it while the map is active.
        /// </summary>
        private Transform _youAreHereTransform;
        /// <summary>
        /// Non-null while one planet is isolated; SelectPlanet and DeselectPlanet both return early
        /// in the wrong state, so only one planet is selected at a time.
        /// </summary>
        private Planet _selectedPlanet;
        /// <summary>
        /// World position the selected planet had before it moved, so DeselectPlanet can send it
        /// back.
        /// </summary>
        private Vector3 _selectedPlanetOrigin;

        /// <summary>
        /// Every planet created by GeneratePlanets; ClearPlanets destroys them and empties the
        /// list.
        /// </summary>
        private List<Planet> _visiblePlanets = new List<Planet>();

        public bool isActive;

        private void Awake()
        {
            // Reads PlanetManager.Instance, so that singleton must exist before this Awake runs.
            selectedPlanetCanvas.worldCamera = PlanetManager.Instance.cam;
        }

        private void Update()
        {
            // The planet orbits every frame, so the ring is moved every frame to stay on it.
            if (_youAreHereTransform != null)
            {
                if (isActive)
                {
                    youAreHereRing.transform.position = _youAreHereTransform.position;
                }
            }
        }

        public void Focus()
        {
            // Puts the game into the selected-item state and pauses the avatar before building the
            // map; isActive is set last, which starts the ring follow in Update.
            PlanetManager.Instance.SelectItemObject(gameObject, true);
            PlanetManager.Instance.planetState = PlanetManager.PlanetState.SelectedItem;
            PlanetManager.Instance.avatarMovement.PauseAvatar();
            EnableStarmapParticles();
            ShowPlanets();
            isActive = true;
        }

        public void BackFromStarmap()
        {
            // Undoes Focus: restores Playing, resumes the avatar, hides the rings and particles,
            // and destroys the generated planets.
            PlanetManager.Instance.planetState = PlanetManager.PlanetState.Playing;
            PlanetManager.Instance.avatarMovement.UnpauseAvatar();
            DisableStarmapParticles();
            ClearPlanets();
            PlanetManager.Instance.selectedPlacedItem = null;
            youAreHereRing.enabled = false;
            isActive = false;
        }

        public void EnableStarmapParticles()
        {
            activeParticle.gameObject.SetActive(true);
            innerRing.enabled = true;
            outerRing.enabled = true;
        }

        public void DisableStarmapParticles()
        {
            activeParticle.gameObject.SetActive(false);
            innerRing.enabled = false;
            outerRing.enabled = false;
        }

        public void ShowPlanets()
        {
            GeneratePlanets();
        }

        public void ClearPlanets()
        {
            foreach (Planet planet in _visiblePlanets)
            {
                planet.Destroy();
            }

            _visiblePlanets.Clear();
        }

        private void GeneratePlanets()
        {
            // The centre planet sits at mapCenter as a child of this map and takes its layer.
            var holder = Instantiate(PlanetGenerator.Instance.planetPrefab, mapCenter.position, Quaternion.identity, transform);
            holder.layer = gameObject.layer;
            var planet = holder.GetComponent<Planet>();
            planet.planetScale = planetScale;
            // Subscribed before ApplyDataToPlanet so the StarmapPlanet is added when generation
            // reports completion; with no orbit transform this planet only spins, at speed 6 about
            // a fixed tilted axis.
            planet.OnGenerated += () => AddStarmapPlanet(planet, null, 0f, 6f, new Vector3(-0.33f, 1f, 0f));
            byte[] bytes = MakerAssets.Instance.GetMEPlanetData(PlanetManager.Instance.mePlanetUid);
            PlanetGenerator.Instance.ApplyDataToPlanet(PlanetGenerator.Instance.PlanetFromData(bytes), planet, PlanetManager.Instance.mePlanetUid);
            _visiblePlanets.Add(planet);

            // Generate Inner Planets
            foreach (string uid in PlanetManager.Instance.innerRingPlanetUids)
            {
                DesignInfo designInfo = DesignManager.Instance.GetDesign(uid);
                // Uids with no known design are skipped.
                if (designInfo != null)
                {
                    AddDesignPlanetAtPoint(designInfo, PlanetOrbit.Inner);
                }
            }

            // Generate User Planets
            DesignInfo designInfo1 = DesignManager.Instance.GetDesign(PlanetManager.Instance.userPlanetUid);
            if (designInfo1 != null)
            {
                AddDesignPlanetAtPoint(designInfo1, PlanetOrbit.Outer);
            }
        }

        private void AddDesignPlanetAtPoint(DesignInfo designInfo, PlanetOrbit planetOrbit)
        {
            // The design data is the text after its first four characters, Base64-decoded and then
            // gzip-decompressed into planet bytes.
            var compressedData = System.Convert.FromBase64String(designInfo.otherData.Substring(4));
            byte[] bytes = GzipUtil.Decompress(compressedData, 0L);
            // A random direction scaled to the ring radius: a direction of (0.6, 0.8) on an inner
            // ring of radius 5 gives (3, 4).
            Vector2 randNormPos = Random.insideUnitCircle.normalized * (planetOrbit == PlanetOrbit.Inner ? innerRing.Radius : outerRing.Radius);
            // The 2D point is laid on mapCenter's right/forward plane, so (3, 4) lands 3 units
            // along right and 4 along forward.
            Vector3 pos = mapCenter.position + mapCenter.transform.right * randNormPos.x + mapCenter.transform.forward * randNormPos.y;
            var holder = Instantiate(PlanetGenerator.Instance.planetPrefab, pos, Quaternion.identity, transform);
            holder.layer = gameObject.layer;
            var planet = holder.GetComponent<Planet>();
            planet.planetScale = planetScale;
            // Outer planets orbit at 2 and spin at 8, inner ones at 1 and 4, all around mapCenter
            // with a random tilt.
            planet.OnGenerated += () => AddStarmapPlanet(planet, mapCenter, planetOrbit == PlanetOrbit.Outer ? 2 : 1, planetOrbit == PlanetOrbit.Outer ? 8 : 4, new Vector3(Random.Range(-.33f, .33f), Random.Range(-1f, 1f), 0f));
            MEPlanet newLocalPlanet = PlanetGenerator.Instance.PlanetFromData(bytes);
            PlanetGenerator.Instance.ApplyDataToPlanet(newLocalPlanet, planet, designInfo.globalUID);
            _visiblePlanets.Add(planet);

            // Marks the planet the player is on, which youAreHereRing then shows.
            if (designInfo.globalUID == PlanetManager.Instance.generatedPlanet.designUid)
            {
                _youAreHereTransform = holder.transform;
                youAreHereRing.enabled = true;
            }
        }

        public void AddStarmapPlanet(Planet planet, Transform orbitTransform, float orbitSpeed, float rotateSpeed, Vector3 rotationAxis)
        {
            // Added at runtime with all settings passed in; its Awake adds the collider that makes
            // the planet clickable.
            planet.gameObject.AddComponent<StarmapPlanet>().Initialise(planet, this, orbitTransform, orbitSpeed, rotateSpeed, rotationAxis);
        }

        public void SelectPlanet(Planet planet)
        {
            // Ignores clicks while a planet is already selected.
            if (_selectedPlanet != null)
            {
                return;
            }

            DisableStarmapParticles();
            foreach (Planet p in _visiblePlanets)
            {
                if (p == planet)
                {
                    // A return tween still running is completed first, so the planet is back at its
                    // origin and its completion callback has already run.
                    p.transform.DOKill(true);
                    _selectedPlanetOrigin = p.transform.position;
                    p.transform.GetComponent<StarmapPlanet>().enabled = false;
                    p.transform.DOMove(selectedPlanetParent.position, selectPlanetTweenDuration);
                    // Falls back to "Planet" when the object has no name.
                    selectedPlanetTitleText.text = !string.IsNullOrEmpty(p.name) ? p.name : "Planet";
                    selectedPlanetUI.SetActive(true);
                    _selectedPlanet = p;
                }
                else
                {
                    // The other planets are deactivated rather than destroyed, so DeselectPlanet
                    // can show them again.
                    p.gameObject.SetActive(false);
                }
            }
        }

        public void DeselectPlanet()
        {
            if (_selectedPlanet == null)
            {
                return;
            }

            foreach (Planet p in _visiblePlanets)
            {
                if (p == _selectedPlanet)
                {
                    // StarmapPlanet stays disabled until the return tween finishes, so orbit and
                    // spin don't fight the tween; each foreach iteration has its own p, so the
                    // callback gets this planet.
                    p.transform.DOMove(_selectedPlanetOrigin, selectPlanetTweenDuration).OnComplete(() => ReEnableStarmapPlanet(p));
                }
                else
                {
                    p.gameObject.SetActive(true);
                }
            }

            selectedPlanetUI.SetActive(false);
            innerRing.enabled = true;
            outerRing.enabled = true;
            _selectedPlanet = null;
            // After the loop, this re-enables the particle object and both rings.
            EnableStarmapParticles();
        }

        private void ReEnableStarmapPlanet(Planet p)
        {
            p.transform.GetComponent<StarmapPlanet>().enabled = true;
        }

        public void GoToPlanet()
        {
            // Needs a selected planet, since it reads _selectedPlanet's design uid; the state
            // changes to Travelling before TravelToPlanet is called.
            DisableStarmapParticles();
            ClearPlanets();
            PlanetManager.Instance.planetState = PlanetManager.PlanetState.Travelling;
            PlanetManager.Instance.selectedPlacedItem = null;
            PlanetManager.Instance.TravelToPlanet(_selectedPlanet.designUid);
        }
    }
}
