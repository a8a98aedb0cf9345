/*
 * Holds a fixed-function OpenGL lighting material as plain float arrays and sends it to the GL
 * state only when asked. Callers fill the values through the setters or take one of the shared
 * static presets, then call ApplyMaterial for a face before drawing; nothing reaches OpenGL until
 * then. Presets are built once by private constructors that copy a 13-value table.
 * InvertedMaterial derives a new instance from an existing one and leaves the source as it was.
 */
using OpenTK.Graphics.OpenGL;
using OpenTK.Graphics;

namespace FantasticMesh
{
  public class Material
  {
    /// <summary>
    /// Packed colour table: indices 0-3 hold ambient RGBA, 4-7 diffuse, 8-11 specular and 12
    /// shininess. The private constructors, ApplyMaterial and InvertedMaterial all rely on this
    /// layout and length.
    /// </summary>
    float[] ADSS = new float[13];
    /// <summary>
    /// Emission is kept apart from the table, so the preset constructors never set it and it stays
    /// zero unless Emission is called.
    /// </summary>
    float[] EMISSION = new float[4];

    /// <summary>
    /// Reads the arrays at call time and sets the five material parameters for the given face
    /// through GL.Material. It needs a current OpenGL context and affects only geometry drawn
    /// afterwards with lighting enabled, so any setter call made later takes effect only after
    /// another ApplyMaterial.
    /// </summary>
    public void ApplyMaterial(MaterialFace mf)
    {
      Color4 ambient = new Color4(ADSS[0], ADSS[1], ADSS[2], ADSS[3]);
      Color4 diffuse = new Color4(ADSS[4], ADSS[5], ADSS[6], ADSS[7]);
      Color4 specular = new Color4(ADSS[8], ADSS[9], ADSS[10], ADSS[11]);
      Color4 emission = new Color4(EMISSION[0], EMISSION[1], EMISSION[2], EMISSION[3]);
      // Shininess is the single trailing entry of the table and goes through the scalar overload
      // of GL.Material.
      float shininess = ADSS[12];

      GL.Material(mf, MaterialParameter.Ambient, ambient);
      GL.Material(mf, MaterialParameter.Diffuse, diffuse);
      GL.Material(mf, MaterialParameter.Emission, emission);
      GL.Material(mf, MaterialParameter.Specular, specular);
      GL.Material(mf, MaterialParameter.Shininess, shininess);
    }
    /// <summary>
    /// Returns a new Material whose ambient and diffuse entries (indices 0-7, alpha included)
    /// become one minus their value, so Chrome's ambient 0.25 becomes 0.75. Specular and shininess
    /// are copied unchanged.
    /// </summary>
    public Material InvertedMaterial
    {
      get
      {
        // The float constructor copies the 13 values into the new instance's own array, so writing
        // im.ADSS below leaves this instance intact; emission is not copied.
        Material im = new Material(ADSS);
        for (int i = 0; i < 8; i++) im.ADSS[i] = 1-ADSS[i];
        return im;
      }
    }
    /// <summary>
    /// The setters only store values: they check no ranges and make no OpenGL call. Calling one on
    /// a preset such as Material.Gold changes that shared instance for every user.
    /// </summary>
    public void Ambient(float R, float G, float B, float A)
    {
      ADSS[0] = R; ADSS[1] = G; ADSS[2] = B; ADSS[3] = A;
    }
    public void Diffuse(float R, float G, float B, float A)
    {
      ADSS[4] = R; ADSS[5] = G; ADSS[6] = B; ADSS[7] = A;
    }
    public void Specular(float R, float G, float B, float A)
    {
      ADSS[8] = R; ADSS[9] = G; ADSS[10] = B; ADSS[11] = A;
    }
    public void Emission(float R, float G, float B, float A)
    {
      EMISSION[0] = R; EMISSION[1] = G; EMISSION[2] = B; EMISSION[3] = A;
    }
    /// <summary>
    /// Stored without clamping, and ApplyMaterial passes it straight to GL.Material.
    /// </summary>
    public void Shininess(float sh)
    {
      ADSS[12] = sh;
    }


    /// <summary>
    /// Starts with every colour, emission and shininess at zero, since both arrays are freshly
    /// allocated.
    /// </summary>
    public Material()
    {
    }

    /// <summary>
    /// Copies exactly indices 0 through 12 and narrows each double to float. values must hold at
    /// least 13 elements or indexing throws IndexOutOfRangeException, and any extra elements are
    /// ignored.
    /// </summary>
    Material(double[] values)
    {
      for(int i=0; i<= 12; i++ )
      {
        ADSS[i] =(float) values[i];
      }
    }
    /// <summary>
    /// Same copy as the double version, used by InvertedMaterial to duplicate an existing table.
    /// </summary>
    Material(float[] values)
    {
      for (int i = 0; i <= 12; i++)
      {
        ADSS[i] = values[i];
      }
    }

    // Material Presets 
    // Shine cannot exceed 128 as that is the maximum allowed by OpenGL
    public static Material Brass { get { return _Brass; } }
    /// <summary>
    /// Every preset getter returns one shared static instance rather than a copy, so a change made
    /// through a setter shows up for all later callers of that preset.
    /// </summary>
    public static Material Bronze { get { return _Bronze; } }
    public static Material Polished_Bronze { get { return _Polished_Bronze; } }
    public static Material Chrome { get { return _Chrome; } }
    public static Material Copper { get { return _Copper; } }
    public static Material Polished_Copper { get { return _Polished_Copper; } }
    public static Material Gold { get { return _Gold; } }
    public static Material Polished_Gold { get { return _Polished_Gold; } }
    public static Material Pewter { get { return _Pewter; } }
    public static Material Silver { get { return _Silver; } }
    public static Material Polished_Silver { get { return _Polished_Silver; } }
    public static Material Emerald { get { return _Emerald; } }
    public static Material Jade { get { return _Jade; } }
    public static Material Obsidian { get { return _Obsidian; } }
    public static Material Pearl { get { return _Pearl; } }
    public static Material Ruby { get { return _Ruby; } }
    public static Material Turquoise { get { return _Turquoise; } }
    public static Material Black_Plastic { get { return _Black_Plastic; } }
    public static Material Black_Rubber { get { return _Black_Rubber; } }
    public static Material Cyan_Plastic { get { return _Cyan_Plastic; } }
    public static Material Green_Plastic { get { return _Green_Plastic; } }
    public static Material Red_Plastic { get { return _Red_Plastic; } }
    public static Material White_Plastic { get { return _White_Plastic; } }
    public static Material Yellow_Plastic { get { return _Yellow_Plastic; } }
    public static Material Cyan_Rubber { get { return _Cyan_Rubber; } }
    public static Material Green_Rubber { get { return _Green_Rubber; } }
    public static Material Red_Rubber { get { return _Red_Rubber; } }
    public static Material White_Rubber { get { return _White_Rubber; } }
    public static Material Yellow_Rubber { get { return _Yellow_Rubber; } }

    /// <summary>
    /// Each preset table lists ambient, diffuse and specular RGBA, then shininess, matching the
    /// ADSS layout. Each is built once, in textual order, when the class is first used.
    /// </summary>
    private static Material _Brass = new Material(new double[]{
                  0.329412, 0.223529, 0.027451, 1d,  // Ambient
                  0.780392, 0.568627, 0.113725, 1d,  // Diffuse
                  0.992157, 0.941176, 0.807843, 1d,  // Specular
                  27.89743616}); // shine
    private static Material _Bronze = new Material(new double[]{
                  0.2125, 0.1275, 0.054, 1d ,        // Ambient
                  0.714, 0.4284, 0.18144, 1d,        // Diffuse
                  0.393548, 0.271906, 0.166721, 1d,  // Specular
                  25.6}); // shine
    private static Material _Chrome = new Material(new double[]{
                  0.25, 0.25, 0.25, 1d,              // Ambient
                  0.4, 0.4, 0.4, 1d,                 // Diffuse
                  0.774597, 0.774597, 0.774597, 1d,  // Specular
                  76.8}); // shine
    private static Material _Copper = new Material(new double[]{
                  0.19125, 0.0735, 0.0225, 1d,       // Ambient
                  0.7038, 0.27048, 0.0828, 1d,       // Diffuse
                  0.256777,0.137622,0.086014, 1d,    // Specular
                  12.8 }); // shine
    private static Material _Polished_Bronze = new Material(new double[]{
                  0.25, 0.148, 0.06475, 1d,          // Ambient
                  0.4, 0.2368, 0.1036, 1d,           // Diffuse
                  0.774597, 0.458561, 0.200621, 1d,  // Specular
                  76.8f }); // shine
    private static Material _Black_Plastic = new Material(new double[]{
                  0.0, 0.0, 0.0, 1d,                 // Ambient
                  0.01, 0.01, 0.01, 1d,              // Diffuse
                  0.5, 0.5, 0.5, 1d,                 // Specular
                  32.0}); // shine
    private static Material _Black_Rubber = new Material(new double[]{
                  0.02, 0.02, 0.02, 1d,              // Ambient
                  0.01, 0.01, 0.01, 1d,              // Diffuse
                  0.4, 0.4, 0.4, 1d,                 // Specular
                  10.0}); // shine
    /// <summary>
    /// Emerald, Obsidian, Pearl, Ruby, Turquoise and Jade carry an alpha below one in all three
    /// colours, such as 0.55 here. Float literals widen exactly to double and narrow back to the
    /// same float, so these values reach ADSS unchanged.
    /// </summary>
    private static Material _Emerald = new Material(new double[]{
                  0.0215, 0.1745, 0.0215, 0.55f,     // Ambient
                  0.07568, 0.61424, 0.07568, 0.55f,  // Diffuse
                  0.633, 0.727811, 0.633, 0.55f,     // Specular
                  76.8f }); // shine
    private static Material _Gold = new Material(new double[]{
                  0.24725, 0.1995, 0.0745, 1d,       // Ambient
                  0.75164,  0.60648, 0.22648, 1d,    // Diffuse
                  0.628281, 0.555802, 0.366065, 1d,  // Specular
                  51.2 }); // shine
    private static Material _Obsidian = new Material(new double[]{
      0.05375f, 0.05f, 0.06625f, 0.82f,              // Ambient
      0.18275f, 0.17f, 0.22525f, 0.82f,              // Diffuse
      0.332741f, 0.328634f, 0.346435f, 0.82f,        // Specular
      38.4f }); // shine
    private static Material _Pearl = new Material(new double[]{
      0.25f, 0.20725f, 0.20725f, 0.922f,             // Ambient
      1.0f, 0.829f, 0.829f, 0.922f,                  // Diffuse
      0.296648f, 0.296648f, 0.296648f, 0.922f,       // Specular
      11.264f }); // shine
    /// <summary>
    /// Pewter is written as 0-255 channel values divided by 255.0, so 27 / 255.0 gives about
    /// 0.1059. The 255.0 makes this a floating-point division, where integer division would yield
    /// 0.
    /// </summary>
    private static Material _Pewter = new Material(new double[]{
      27 / 255.0, 15 / 255.0, 29 / 255.0, 1d,         // Ambient
      109 / 255.0, 120 / 255.0, 138 / 255.0, 1d,         // Diffuse
      85 / 255.0, 85 / 255.0, 133 / 255.0, 1d,        // Specular
      9.84615 }); // shine
    private static Material _Polished_Gold = new Material(new double[]{
      0.24725f, 0.2245f, 0.0645f, 1d,                // Ambient
      0.34615f, 0.3143f, 0.0903f, 1d,                // Diffuse
      0.797357f, 0.723991f, 0.208006f, 1d,           // Specular
      83.2f }); // shine
    private static Material _Polished_Silver = new Material(new double[]{
      0.23125f, 0.23125f, 0.23125f, 1d,              // Ambient
      0.2775f, 0.2775f, 0.2775f, 1d,                 // Diffuse
      0.773911f, 0.773911f, 0.773911f, 1d,           // Specular
      89.6f }); // shine
    private static Material _Ruby = new Material(new double[]{
      0.1745f, 0.01175f, 0.01175f, 0.55f,            // Ambient
      0.61424f, 0.04136f, 0.04136f, 0.55f,           // Diffuse
      0.727811f, 0.626959f, 0.626959f, 0.55f,        // Specular
      76.8f }); // shine
    private static Material _Silver = new Material(new double[]{
      0.19225f, 0.19225f, 0.19225f, 1d,              // Ambient
      0.50754f, 0.50754f, 0.50754f, 1d,              // Diffuse
      0.508273f, 0.508273f, 0.508273f, 1d,           // Specular
      102.4f }); // shine
    private static Material _Turquoise = new Material(new double[]{
      0.1f, 0.18725f, 0.1745f, 0.8f,                 // Ambient
      0.396f, 0.74151f, 0.69102f, 0.8f,              // Diffuse
      0.297254f, 0.30829f, 0.306678f, 0.8f,          // Specular
      12.8f }); // shine
    private static Material _Jade = new Material(new double[]{
      0.135f, 0.2225f, 0.1575f, 0.95f,               // Ambient
      0.54f, 0.89f, 0.63f, 0.95f,                    // Diffuse
      0.316228f, 0.316228f, 0.316228f, 0.95f,        // Specular
      12.8f }); // shine
    private static Material _Polished_Copper = new Material(new double[]{
    0.2295f, 0.08825f, 0.0275f, 1d,                // Ambient
    0.5508f, 0.2118f, 0.066f, 1d,                  // Diffuse
    0.580594f, 0.223257f, 0.06957f, 1d,            // Specular
    51.2f }); // shine
    /// <summary>
    /// The plastic and rubber presets mix in integer literals such as 1 and 32, which convert
    /// implicitly to double in the array initializer.
    /// </summary>
    private static Material _Cyan_Plastic = new Material(new double[]{
      0.0f, 0.1f, 0.06f, 1.0f,                       // Ambient
      0.0f, 0.50980392f, 0.50980392f, 1.0f,          // Diffuse
      0.50196078f, 0.50196078f, 0.50196078f, 1,      // Specular
      32 }); // shine
    private static Material _Green_Plastic = new Material(new double[]{
      0.0f, 0.0f, 0.0f, 1.0f,                        // Ambient
      0.1f, 0.35f, 0.1f, 1,                          // Diffuse
      0.45f, 0.55f, 0.45f, 1,                        // Specular
      32 }); // shine
    private static Material _Red_Plastic = new Material(new double[]{
      0.0f, 0.0f, 0.0f, 1.0f,                        // Ambient
      0.5f, 0.0f, 0.0f, 1,                           // Diffuse
      0.7f, 0.6f, 0.6f, 1,                           // Specular
      32 }); // shine
    private static Material _White_Plastic = new Material(new double[]{
      0.0f, 0.0f, 0.0f, 1.0f,                        // Ambient
      0.55f, 0.55f, 0.55f, 1,                        // Diffuse
      0.7f, 0.7f, 0.7f, 1,                           // Specular
      32 }); // shine
    private static Material _Yellow_Plastic = new Material(new double[]{
      0.0f, 0.0f, 0.0f, 1.0f,                        // Ambient
      0.5f, 0.5f, 0.0f, 1,                           // Diffuse
      0.6f, 0.6f, 0.5f, 1,                           // Specular
      32 }); // shine
    /// <summary>
    /// The rubber presets use a shininess of 10 against 32 for the plastics, which gives a broader,
    /// duller specular highlight.
    /// </summary>
    private static Material _Cyan_Rubber = new Material(new double[]{
      0.0f, 0.05f, 0.05f, 1.0f,                      // Ambient
      0.4f, 0.5f, 0.5f, 1,                           // Diffuse
      0.04f, 0.7f, 0.7f, 1,                          // Specular
      10 }); // shine
    private static Material _Green_Rubber = new Material(new double[]{
      0.0f, 0.05f, 0.0f, 1.0f,                       // Ambient
      0.4f, 0.5f, 0.4f, 1,                           // Diffuse
      0.04f, 0.7f, 0.04f, 1,                         // Specular
      10 }); // shine
    private static Material _Red_Rubber = new Material(new double[]{
      0.05f, 0.0f, 0.0f, 1.0f,                       // Ambient
      0.5f, 0.4f, 0.4f, 1,                           // Diffuse
      0.7f, 0.04f, 0.04f, 1,                         // Specular
      10 }); // shine
    private static Material _White_Rubber = new Material(new double[]{
      0.05f, 0.05f, 0.05f, 1.0f,                     // Ambient
      0.5f, 0.5f, 0.5f, 1,                           // Diffuse
      0.7f, 0.7f, 0.7f, 1,                           // Specular
      10 }); // shine
    private static Material _Yellow_Rubber = new Material(new double[]{
      0.05f, 0.05f, 0.0f, 1.0f,                      // Ambient
      0.5f, 0.5f, 0.4f, 1,                           // Diffuse
      0.7f, 0.7f, 0.04f, 1,                          // Specular
      10 }); // shine
  }

}
