/*
 * Grades how closely data profiles match, in order from VeryClose to VeryFar.
 */
namespace ObvoNo.Model.Validators
{
    public enum DataProfileFuzzyMatch
    {
        VeryClose,
        Close,
        Neutral,
        Far,
        VeryFar,
    }
}
