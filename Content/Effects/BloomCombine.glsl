// params: BloomIntensity=1.25 BaseIntensity=1 BloomSaturation=1 BaseSaturation=1
// textures: BloomTexture
vec3 saturate3(vec3 c, float s)
{
   float l = dot(c, vec3(0.3, 0.59, 0.11));
   return mix(vec3(l, l, l), c, s);
}
void main()
{
   vec4 base = texture2D(ps_s0, vTexCoord0.xy);
   vec3 bloom = saturate3(texture2D(ps_s1, vTexCoord0.xy).rgb, BloomSaturation) * BloomIntensity;
   vec3 b = saturate3(base.rgb, BaseSaturation) * BaseIntensity;
   b *= (1.0 - clamp(bloom, 0.0, 1.0));
   gl_FragColor = vec4(b + bloom, base.a);
}
