using System.Runtime.CompilerServices;

namespace QuavaVo.Localization
{
    /// <summary>
    /// Lists all known in-game supported locales.
    /// </summary>
    public enum Locale
    {
        /// <summary>
        /// Values follow declaration order, so en is 12; appending keeps existing numbers stable.
        /// </summary>
        af, ar, eu, be, bg, ca, zh, cs, da, nl, et,
        fo, en, fi, fr, de, el, he, hu, id, it, ja,
        ko, lv, lt, no, pl, pt, hr, sk, sl, ro, ru,
        es, sv, th, tr, uk, vi, xx, zz
    }
}
