/*
 * Adds a Fmt extension so a format string can call string.Format on itself.
 */
namespace netshared {
  public static class StringExt {
    public static string Fmt(this string str, params object[] pars) {
      return string.Format(str, pars);
    }
  }
}
