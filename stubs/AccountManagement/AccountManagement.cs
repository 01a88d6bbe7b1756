// Stand-in for System.DirectoryServices.AccountManagement (not part of Mono): only the members the program calls.
// This machine belongs to no domain, so the current user has no e-mail address.
namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType { Machine, Domain, ApplicationDirectory }

    public class PrincipalContext : IDisposable
    {
        public PrincipalContext(ContextType contextType) { }

        public void Dispose() { }
    }

    public class UserPrincipal
    {
        public static UserPrincipal Current => new UserPrincipal();

        public string EmailAddress => null;
    }
}
