/*
 * Reports that every trail style except SpaceDistortion supports color.
 */
using UnityEngine;

namespace TrailsFX {
	public static class TrailStyleProperties {

		public static bool supportsColor(this TrailStyle s) {
            return s != TrailStyle.SpaceDistortion;
		}

	}

}
