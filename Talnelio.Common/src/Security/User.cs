/*
 * A SecurityEntity with an email. Setting Email raises the modified event, but the constructors
 * set it without one.
 */
namespace Talnelio.Common.Security {
  public class User : SecurityEntity {
    private string email;

    public User(string name, string displayName)
      : base(name, displayName, null) {
    }

    public User(string name, string displayName, string uid)
      : base(name, displayName, uid) {
    }

    public User(string name, string displayName, string uid, string email)
      :base(name, displayName, uid) {
      this.email = email;
    }

    public virtual string Email {
      get { return email; }
      set {
        // Assigning the current value returns early, so no event is raised.
        if (email == value) return;
        email = value;
        RaiseSecurityEntityModified(this, new SecurityEntityEventArgs(this));
      }
    }
  }
}
