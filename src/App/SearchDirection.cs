/*
 * Search directions with Both equal to Back plus Forward, so bit tests work.
 */
namespace PelreLia.App {
    public enum SearchDirection {
        Back = 1,
        Forward = 2,
        Both = 3
    }
}
