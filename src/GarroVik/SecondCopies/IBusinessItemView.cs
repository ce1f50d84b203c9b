/*
 * Lifecycle of a business view: activate, deactivate, and named actions with loose arguments.
 */
using System;

namespace GarroVik
{
    public interface IBusinessItemView
    {
        void Active(ICWindowEventArgs e);

        void Deactivate(ICWindowEventArgs e);

        void SendAction(String actionName, params object[] args);
    }
}
