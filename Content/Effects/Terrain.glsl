// params: Contrast=0 Saturation=0.5
void main()
{
   vec4 c = texture2D(ps_s0, vTexCoord0.xy);
   vec3 rgb = (c.rgb - 0.5 * c.a) * (1.0 + Contrast) + 0.5 * c.a;
   float l = dot(rgb, vec3(0.299, 0.587, 0.114));
   gl_FragColor = vec4(clamp(mix(vec3(l, l, l), rgb, 2.0 * Saturation), 0.0, 1.0), c.a) * vFrontColor;
}
