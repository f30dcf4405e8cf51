using System.Collections.Generic;

namespace ag
{
    /// <summary>
    /// Extra per-vertex channels for a mesh, handed to the colour components through a generic
    /// input, with two flags for the crease passes. A channel that is null or empty is absent; one
    /// value stands for every vertex. The empty set has no channels and both flags off.
    /// </summary>
    public class VertexValueSet
    {
        private readonly List<double>[] channels = new List<double>[5];
        private readonly bool findCreases;
        private readonly bool otherSide;

        public VertexValueSet() { }

        /// <param name="findCreases">Work out the creases from the dihedral angles (and the cross sections from them).</param>
        /// <param name="otherSide">Then run a second pass for the creases that fold the other way.</param>
        public VertexValueSet(List<double> first, List<double> second, List<double> third, List<double> fourth, List<double> fifth, bool findCreases, bool otherSide)
        {
            channels = new[] { first, second, third, fourth, fifth };
            this.findCreases = findCreases;
            this.otherSide = otherSide;
        }

        public List<double> First() => channels[0];
        public List<double> Second() => channels[1];
        public List<double> Third() => channels[2];
        public List<double> Fourth() => channels[3];
        public List<double> Fifth() => channels[4];

        public bool FindCreases() => findCreases;
        public bool OtherSide() => otherSide;
    }
}
