/*
 * Blur algorithm choice, Gaussian or Kawase. Gaussian is the zero default.
 */
namespace HighlightPlus {
    public enum BlurMethod {
        Gaussian,
        Kawase
    }
}
