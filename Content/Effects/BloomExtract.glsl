// params: BloomThreshold=0.25
void main()
{
   vec4 c = texture2D(ps_s0, vTexCoord0.xy);
   gl_FragColor = vec4(clamp((c.rgb - BloomThreshold) / (1.0 - BloomThreshold), 0.0, 1.0), 1.0);
}
