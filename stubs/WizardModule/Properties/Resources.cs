// Stand-in for the resources of the PCmover wizard (WizardModule), which is not rebuilt: the one string
// the transfer manager reads.
namespace WizardModule.Properties
{
    public static class Resources
    {
        /// <summary>
        /// The certificate server a computer's SSL certificate is created with. A hidden value: the
        /// wizard's string is not in the tree, so it is empty.
        /// </summary>
        public static string LP_CertificateServer => "";
    }
}
