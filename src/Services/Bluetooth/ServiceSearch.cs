/*
 * Declares an internal ServiceSearch class with no members in the Bluetooth services namespace.
 */
using pribeNor.Models;
using Microsoft.Maui.ApplicationModel;

namespace pribeNor.Services.Bluetooth
{
    class ServiceSearch
    {



    }
}
