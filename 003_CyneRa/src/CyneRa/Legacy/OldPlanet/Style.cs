/*
 * Two planet styles, LowPoly and Terrace. LowPoly is the zero default.
 */
namespace CyneRa.Legacy.OldPlanet {
    using Newtonsoft.Json;
    using UnityEngine;

    public enum Style { LowPoly, Terrace }//00-LIVE
}
