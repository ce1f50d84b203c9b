/*
 * Callback signature that receives the TaskInfo raising it plus its event arguments.
 */
using System;

namespace GarroVik
{
    public delegate void TaskActionDelegate(TaskInfo sender, EventArgs e);
}
