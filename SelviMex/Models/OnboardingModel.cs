namespace SelviMex.Models
{
    /// <summary>
    /// An onboarding page entry; the onboarding view model keeps a list of them.
    /// </summary>
    public class OnboardingModel
    {
    }
}
