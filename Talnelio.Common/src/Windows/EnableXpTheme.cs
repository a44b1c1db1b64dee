/*
 * Turns on visual styles for the calling thread for the lifetime of an instance by activating an
 * activation context. The constructor creates a context once, shared by all instances under a
 * lock, then activates it and keeps the cookie. Dispose or the finalizer deactivates with that
 * cookie. The static handle is never released, so later instances reuse it. Nothing is activated
 * if enable is false or themes are not supported.
 */
namespace Talnelio.Common.Windows
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Security.Permissions;
    using System.Security.Principal;
    using System.Windows.Forms;
    using Talnelio.Common.Interop.WinApi;

    using df = dotfuscator.df;

    [SuppressUnmanagedCodeSecurity]
    public class EnableXpTheme : IDisposable
    {
        /// <summary>
        /// Zero means nothing is active. ActivateActCtx sets it, and it is cleared only after a
        /// successful deactivation.
        /// </summary>
        private IntPtr cookie;

        private static readonly Object syncObject = new Object();
        private static ACTCTX enableThemingActivationContext;
        private static IntPtr activationContextHandle;
        private static Boolean contextCreationSucceeded = false;

        public EnableXpTheme( Boolean enable )
        {
            if( enable == false )
                return;

            if( OSFeature.Feature.IsPresent( OSFeature.Themes ) == false )
                return;

            if( CreateActContext() == false )
                return;

            Kernel32Dll.ActivateActCtx( activationContextHandle, ref this.cookie );
        }

        ~EnableXpTheme()
        {
            this.Dispose( false );
        }

        void IDisposable.Dispose()
        {
            this.Dispose( true );
            GC.SuppressFinalize( this );
        }

        private void Dispose( Boolean explicitDisposing )
        {
            // A zero cookie covers both a context that was never activated and a repeated Dispose,
            // so those calls do nothing.
            if( this.cookie == IntPtr.Zero )
                return;

            try
            {
                // If deactivation fails, the cookie is kept, so a later Dispose call tries again.
                if( Kernel32Dll.DeactivateActCtx( 0, this.cookie ) == true )
                    this.cookie = IntPtr.Zero;
            }
            catch
            {
                // ignore all errors when finalizing
            }
        }

        private static Boolean CreateActContext()
        {
            lock( syncObject )
            {
                // A successful result is cached, but a failure is not, so every later constructor
                // tries creating the context again.
                if( contextCreationSucceeded == true )
                    return true;

                // Path discovery is asserted only while reading the location of the core library,
                // and the finally block reverts it.
                new FileIOPermission( PermissionState.None ) { AllFiles = FileIOPermissionAccess.PathDiscovery }.Assert();

                String assemblyFileName;

                try
                {
                    assemblyFileName = typeof( Object ).Assembly.Location;
                }
                finally
                {
                    CodeAccessPermission.RevertAssert();
                }

                String assemblyDir = Path.GetDirectoryName( assemblyFileName );

                if( assemblyDir == null )
                    return false;

                enableThemingActivationContext = new ACTCTX();

                enableThemingActivationContext.cbSize = Marshal.SizeOf( typeof( ACTCTX ) );
                enableThemingActivationContext.lpAssemblyDirectory = assemblyDir;
                enableThemingActivationContext.dwFlags = ActCtxFlags.ACTCTX_FLAG_ASSEMBLY_DIRECTORY_VALID;

                // The manifest source is a file name from df.bxy joined to the directory of the
                // core library.
                enableThemingActivationContext.lpSource = Path.Combine( assemblyDir, df.bxy( 99022 ) );

                activationContextHandle = Kernel32Dll.CreateActCtx( ref enableThemingActivationContext );

                // CreateActCtx returns INVALID_HANDLE_VALUE, which is -1, on failure.
                contextCreationSucceeded = activationContextHandle != new IntPtr( -1 );

                return contextCreationSucceeded;
            }
        }
    }
}
