/*
 * Write-only property through which a screen is handed its logout Action.
 */
using System;

namespace DorveRex.Core
{
    public interface ILogoutableScreen
    {
        Action LogoutAction { set; }
    }
}
