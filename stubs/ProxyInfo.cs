// Stand-in for the business layer's ProxyInfo, which is a separate part of the larger product and
// not in this repository. It only reports which plan it was asked to run.
using System;

namespace ObteVel.BLL
{
    public class ProxyInfo
    {
        public void ExecPlan(int plan)
        {
            Console.WriteLine("ProxyInfo.ExecPlan: plan " + plan);
        }
    }
}
