/*
 * A folder path and the clips found in it.
 */
using System.Collections.Generic;

namespace MediaEngine.Interfaces {
    public interface IFolder {

        string Path { get; set; }

        List<IClip> Media { get; set; }
    }
}
